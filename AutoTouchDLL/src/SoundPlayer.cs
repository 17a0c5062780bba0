using System;
using System.Runtime.InteropServices;

namespace AutoTouchDLL
{
    /// <summary>
    /// Reads and sets the volume and mute controls of a destination line of the first mixer
    /// device through winmm's mixer API. Volumes are bytes, 0 to 255, spread over the volume
    /// control's minimum..maximum. A line or control the mixer does not have, or a failing mixer
    /// call, leaves the values as they were: there is nothing to read or set.
    /// </summary>
    internal class SoundPlayer
    {
        /// <summary>
        /// The component types of mixer destination lines (MIXERLINE_COMPONENTTYPE_DST_*).
        /// </summary>
        public enum ComponentType : uint
        {
            DST_UNDEFINED = 0,
            DST_DIGITAL = 1,
            DST_LINE = 2,
            DST_MONITOR = 3,
            DST_SPEAKERS = 4,
            DST_HEADPHONES = 5,
            DST_TELEPHONE = 6,
            DST_WAVEIN = 7,
            DST_VOICEIN = 8
        }

        /// <summary>
        /// Reads the line's volume (0..255) and mute state. Without a mute control the line
        /// counts as not muted.
        /// </summary>
        public void GetVolume(ComponentType type, ref byte volume, ref bool mute)
        {
            IntPtr mixer;
            if (mixerOpen(out mixer, 0, IntPtr.Zero, IntPtr.Zero, MIXER_OBJECTF_MIXER) != MMSYSERR_NOERROR)
            {
                return;
            }
            try
            {
                MIXERCONTROL control;
                uint value;
                if (FindControl(mixer, type, MIXERCONTROL_CONTROLTYPE_VOLUME, out control)
                    && GetValue(mixer, control.dwControlID, out value))
                {
                    volume = ToByte(value, control.dwMinimum, control.dwMaximum);
                }
                if (!FindControl(mixer, type, MIXERCONTROL_CONTROLTYPE_MUTE, out control))
                {
                    mute = false;
                }
                else if (GetValue(mixer, control.dwControlID, out value))
                {
                    mute = value != 0;
                }
            }
            finally
            {
                mixerClose(mixer);
            }
        }

        /// <summary>
        /// Sets the line's volume (0..255, on all its channels alike) and mute state.
        /// </summary>
        public void SetVolume(ComponentType type, byte volume, bool mute)
        {
            IntPtr mixer;
            if (mixerOpen(out mixer, 0, IntPtr.Zero, IntPtr.Zero, MIXER_OBJECTF_MIXER) != MMSYSERR_NOERROR)
            {
                return;
            }
            try
            {
                MIXERCONTROL control;
                if (FindControl(mixer, type, MIXERCONTROL_CONTROLTYPE_VOLUME, out control))
                {
                    SetValue(mixer, control.dwControlID, FromByte(volume, control.dwMinimum, control.dwMaximum));
                }
                if (FindControl(mixer, type, MIXERCONTROL_CONTROLTYPE_MUTE, out control))
                {
                    SetValue(mixer, control.dwControlID, mute ? 1u : 0u);
                }
            }
            finally
            {
                mixerClose(mixer);
            }
        }

        /// <summary>
        /// Maps a control value in minimum..maximum onto 0..255, rounding to the nearest step.
        /// </summary>
        internal static byte ToByte(uint value, uint minimum, uint maximum)
        {
            if (maximum <= minimum || value <= minimum)
            {
                return 0;
            }
            if (value >= maximum)
            {
                return 255;
            }
            ulong range = maximum - minimum;
            return (byte)(((value - minimum) * 255UL + range / 2) / range);
        }

        /// <summary>
        /// Maps 0..255 onto minimum..maximum, rounding to the nearest value, so that ToByte gives
        /// the same byte back whenever the range has at least 255 steps.
        /// </summary>
        internal static uint FromByte(byte volume, uint minimum, uint maximum)
        {
            if (maximum <= minimum)
            {
                return minimum;
            }
            return minimum + (uint)(((ulong)(maximum - minimum) * volume + 127UL) / 255UL);
        }

        /// <summary>
        /// Finds the control of the given type on the destination line of the given type.
        /// </summary>
        private static bool FindControl(IntPtr mixer, ComponentType type, uint controlType, out MIXERCONTROL control)
        {
            control = new MIXERCONTROL();
            MIXERLINE line = new MIXERLINE();
            line.cbStruct = Marshal.SizeOf(typeof(MIXERLINE));
            line.dwComponentType = (uint) type;
            if (mixerGetLineInfo(mixer, ref line, MIXER_OBJECTF_HMIXER | MIXER_GETLINEINFOF_COMPONENTTYPE) != MMSYSERR_NOERROR)
            {
                return false;
            }

            int size = Marshal.SizeOf(typeof(MIXERCONTROL));
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                MIXERLINECONTROLS controls = new MIXERLINECONTROLS();
                controls.cbStruct = Marshal.SizeOf(typeof(MIXERLINECONTROLS));
                controls.dwLineID = line.dwLineID;
                controls.dwControlType = controlType;
                controls.cControls = 1;
                controls.cbmxctrl = size;
                controls.pamxctrl = buffer;
                if (mixerGetLineControls(mixer, ref controls, MIXER_OBJECTF_HMIXER | MIXER_GETLINECONTROLSF_ONEBYTYPE) != MMSYSERR_NOERROR)
                {
                    return false;
                }
                control = (MIXERCONTROL) Marshal.PtrToStructure(buffer, typeof(MIXERCONTROL));
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Reads a control's value for all channels as one (an unsigned or boolean detail: both
        /// are four bytes).
        /// </summary>
        private static bool GetValue(IntPtr mixer, uint controlId, out uint value)
        {
            value = 0;
            IntPtr buffer = Marshal.AllocHGlobal(4);
            try
            {
                MIXERCONTROLDETAILS details = Details(controlId, buffer);
                if (mixerGetControlDetails(mixer, ref details, MIXER_OBJECTF_HMIXER | MIXER_GETCONTROLDETAILSF_VALUE) != MMSYSERR_NOERROR)
                {
                    return false;
                }
                value = (uint) Marshal.ReadInt32(buffer);
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Sets a control's value on all channels alike.
        /// </summary>
        private static void SetValue(IntPtr mixer, uint controlId, uint value)
        {
            IntPtr buffer = Marshal.AllocHGlobal(4);
            try
            {
                Marshal.WriteInt32(buffer, (int) value);
                MIXERCONTROLDETAILS details = Details(controlId, buffer);
                mixerSetControlDetails(mixer, ref details, MIXER_OBJECTF_HMIXER | MIXER_SETCONTROLDETAILSF_VALUE);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static MIXERCONTROLDETAILS Details(uint controlId, IntPtr buffer)
        {
            MIXERCONTROLDETAILS details = new MIXERCONTROLDETAILS();
            details.cbStruct = Marshal.SizeOf(typeof(MIXERCONTROLDETAILS));
            details.dwControlID = controlId;
            details.cChannels = 1;
            details.cbDetails = 4;
            details.paDetails = buffer;
            return details;
        }

        #region winmm mixer API
        private const int MMSYSERR_NOERROR = 0;
        private const uint MIXER_OBJECTF_MIXER = 0x00000000;
        private const uint MIXER_OBJECTF_HMIXER = 0x80000000;
        private const uint MIXER_GETLINEINFOF_COMPONENTTYPE = 0x00000003;
        private const uint MIXER_GETLINECONTROLSF_ONEBYTYPE = 0x00000002;
        private const uint MIXER_GETCONTROLDETAILSF_VALUE = 0x00000000;
        private const uint MIXER_SETCONTROLDETAILSF_VALUE = 0x00000000;
        private const uint MIXERCONTROL_CONTROLTYPE_VOLUME = 0x50030001;
        private const uint MIXERCONTROL_CONTROLTYPE_MUTE = 0x20010002;

        // mmsystem.h packs its structures on byte boundaries.
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct MIXERLINE
        {
            public int cbStruct;
            public uint dwDestination;
            public uint dwSource;
            public uint dwLineID;
            public uint fdwLine;
            public IntPtr dwUser;
            public uint dwComponentType;
            public uint cChannels;
            public uint cConnections;
            public uint cControls;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
            public uint dwType;
            public uint dwDeviceID;
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        private struct MIXERCONTROL
        {
            public int cbStruct;
            public uint dwControlID;
            public uint dwControlType;
            public uint fdwControl;
            public uint cMultipleItems;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string szShortName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
            // Bounds: a union of six DWORDs, here as the unsigned minimum and maximum.
            public uint dwMinimum;
            public uint dwMaximum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public uint[] dwBoundsReserved;
            // Metrics: a union of six DWORDs, cSteps first.
            public uint cSteps;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public uint[] dwMetricsReserved;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct MIXERLINECONTROLS
        {
            public int cbStruct;
            public uint dwLineID;
            // A union with dwControlID.
            public uint dwControlType;
            public int cControls;
            public int cbmxctrl;
            public IntPtr pamxctrl;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct MIXERCONTROLDETAILS
        {
            public int cbStruct;
            public uint dwControlID;
            public int cChannels;
            // A union with cMultipleItems.
            public IntPtr hwndOwner;
            public int cbDetails;
            public IntPtr paDetails;
        }

        [DllImport("winmm.dll", ExactSpelling = true)]
        private static extern int mixerOpen(out IntPtr phmx, uint uMxId, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);

        [DllImport("winmm.dll", ExactSpelling = true)]
        private static extern int mixerClose(IntPtr hmx);

        [DllImport("winmm.dll", EntryPoint = "mixerGetLineInfoA", ExactSpelling = true, CharSet = CharSet.Ansi)]
        private static extern int mixerGetLineInfo(IntPtr hmxobj, ref MIXERLINE pmxl, uint fdwInfo);

        [DllImport("winmm.dll", EntryPoint = "mixerGetLineControlsA", ExactSpelling = true, CharSet = CharSet.Ansi)]
        private static extern int mixerGetLineControls(IntPtr hmxobj, ref MIXERLINECONTROLS pmxlc, uint fdwControls);

        [DllImport("winmm.dll", EntryPoint = "mixerGetControlDetailsA", ExactSpelling = true)]
        private static extern int mixerGetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, uint fdwDetails);

        [DllImport("winmm.dll", ExactSpelling = true)]
        private static extern int mixerSetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, uint fdwDetails);
        #endregion
    }
}
