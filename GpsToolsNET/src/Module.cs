/*
 * Process-wide support for the rest of the library: fixed error texts held in unmanaged memory as
 * sbyte*, an allocate and free pair over the unmanaged heap, the handle counter, Win32 serial-port
 * and CreateFile declarations, thin wrappers over System.Math, and the DCB and COMMTIMEOUTS
 * layouts those serial calls take. The error pointers are static readonly fields built through
 * m_errmsg and @new when the class is first used, so they exist before any code reads them. Every
 * object that reports errors through gtError hands out these same pointers. Each native call is
 * declared twice: the ...XP form binds to kernel32 and the ...CE form to coredll, with identical
 * parameters.
 */
using System;
using System.Runtime.InteropServices;

    class Module {

        /// <summary>
        /// Error texts handed out as sbyte*: each is copied once into unmanaged memory as
        /// NUL-terminated ASCII and never freed, so the pointer stays valid for the process.
        /// </summary>
        public static unsafe readonly sbyte* ERRMSG_INVALID_ARGUMENT = m_errmsg("Invalid argument");
        public static unsafe readonly sbyte* ERRMSG_INVALID_LATITUDE = m_errmsg("Invalid latitude");
        public static unsafe readonly sbyte* ERRMSG_DEGREES_BETWEEN_0_AND_90 = m_errmsg("Degrees must be between 0 and 90");
        public static unsafe readonly sbyte* ERRMSG_INVALID_ZONE = m_errmsg("Invalid zone");
        public static unsafe readonly sbyte* ERRMSG_GRID_DOES_NOT_SUPPORT_ZONES = m_errmsg("Grid does not support zones");
        public static unsafe readonly sbyte* ERRMSG_UNKNOWN_DATUM = m_errmsg("Unknown datum");
        public static unsafe readonly sbyte* ERRMSG_UNKNOWN_GRID = m_errmsg("Unknown grid");
        public static unsafe readonly sbyte* ERRMSG_UNKNOWN_BAUDRATE = m_errmsg("Unknown baud rate");
        public static unsafe readonly sbyte* ERRMSG_OUT_OF_BOUNDS = m_errmsg("Index out of bounds");
        public static unsafe readonly sbyte* ERRMSG_PORT_CANNOT_BE_ENABLED = m_errmsg("Not allowed while the port is enabled");
        public static unsafe readonly sbyte* ERRMSG_PORT_MUST_BE_ENABLED = m_errmsg("The port must be enabled");
        public static unsafe readonly sbyte* ERRMSG_AUTODETECT_MODE_NOT_ALLOWED = m_errmsg("Not allowed in auto-detect mode");
        public static unsafe readonly sbyte* ERRMSG_NOEVENT_NOT_SET = m_errmsg("NoEvents must be set");
        public static unsafe readonly sbyte* ERRMSG_FAILED_TO_END_SERIAL_THREAD = m_errmsg("Failed to end the serial thread");
        public static unsafe readonly sbyte* ERRMSG_FAILED_TO_OPEN_PORT = m_errmsg("Failed to open the COM port");
        public static unsafe readonly sbyte* ERRMSG_FAILED_TO_SET_BAUDRATE = m_errmsg("Failed to set the baud rate of the COM port");
        public static unsafe readonly sbyte* ERRMSG_FAILED_TO_READ_PORT = m_errmsg("Failed to read from the COM port");
        public static unsafe readonly sbyte* ERRMSG_FAILED_TO_WRITE_PORT = m_errmsg("Failed to write to the COM port");
        public static unsafe readonly sbyte* ERRMSG_INVALID_LICENSE_KEY = m_errmsg("Invalid license key");

        /// <summary>
        /// Copies text into a fresh block, one char narrowed to one byte. For example "Invalid
        /// zone" has 12 chars, so it takes 13 bytes, with the terminator at index 12.
        /// </summary>
        private static unsafe sbyte* m_errmsg(string text)
        {
            // @new takes a uint, and the +1 reserves room for the terminating NUL.
            sbyte* p = (sbyte*) @new((uint) text.Length + 1);
            for (int i = 0; i < text.Length; i++)
                p[i] = (sbyte) text[i];
            // new string(sbyte*), which the error readers use, scans for this NUL to find where
            // the text ends.
            p[text.Length] = 0;
            return p;
        }

        /// <summary>
        /// Last handle given out by gtHandle.CreateNewHandle.
        /// </summary>
        public static int last_handle = 0;

        /// <summary>
        /// Raw buffers of size bytes from the unmanaged heap, for the C++ new and delete; delete of
        /// null does nothing.
        /// </summary>
        public static unsafe void* @new(uint size)
        {
            // The uint size is cast to int for AllocHGlobal, and the block's contents start
            // undefined, so callers write every byte they later read, as m_errmsg does.
            return (void*) Marshal.AllocHGlobal((int) size);
        }

        public static unsafe void delete(void* p)
        {
            if (p != null)
                Marshal.FreeHGlobal((IntPtr) p);
        }

        /// <summary>
        /// SetLastError=true keeps the Win32 error code so Marshal.GetLastWin32Error can read it
        /// after a failed call. Handles travel as 32-bit ints in these declarations.
        /// </summary>
        [DllImport("kernel32", EntryPoint="CreateFile", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern unsafe int CreateFileXP(string lpFileName, int dwDesiredAccess, int dwShareMode, void* securityAttrs, int dwCreationDisposition, int dwFlagsAndAttributes, void* hTemplateFile);

        /// <summary>
        /// With CharSet.Auto and the entry point CreateFile, the marshaller looks for the A or W
        /// export that suits the platform and marshals lpFileName to match it.
        /// </summary>
        [DllImport("coredll", EntryPoint="CreateFile", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern unsafe int CreateFileCE(string lpFileName, int dwDesiredAccess, int dwShareMode, void* securityAttrs, int dwCreationDisposition, int dwFlagsAndAttributes, void* hTemplateFile);

        /// <summary>
        /// flag is the Win32 PURGE_ bit mask, which chooses the queues and pending operations to
        /// drop.
        /// </summary>
        [DllImport("kernel32", EntryPoint="PurgeComm", SetLastError=true)]
        public static extern bool PurgeCommXP(int handle, int flag);

        [DllImport("coredll", EntryPoint="PurgeComm", SetLastError=true)]
        public static extern bool PurgeCommCE(int handle, int flag);

        /// <summary>
        /// func is one Win32 extended-function code, such as setting or clearing DTR or RTS.
        /// </summary>
        [DllImport("kernel32", EntryPoint="EscapeCommFunction", SetLastError=true)]
        public static extern bool EscapeCommFunctionXP(int handle, int func);

        [DllImport("coredll", EntryPoint="EscapeCommFunction", SetLastError=true)]
        public static extern bool EscapeCommFunctionCE(int handle, int func);

        /// <summary>
        /// Takes a pointer to a COMMTIMEOUTS. Its sequential layout of five uints matches the
        /// native struct field for field.
        /// </summary>
        [DllImport("kernel32", EntryPoint="SetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool SetCommTimeoutsXP(int handle, COMMTIMEOUTS* timeouts);

        [DllImport("coredll", EntryPoint="SetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool SetCommTimeoutsCE(int handle, COMMTIMEOUTS* timeouts);

        [DllImport("kernel32", EntryPoint="GetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool GetCommTimeoutsXP(int handle, COMMTIMEOUTS* timeouts);

        [DllImport("coredll", EntryPoint="GetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool GetCommTimeoutsCE(int handle, COMMTIMEOUTS* timeouts);

        /// <summary>
        /// The native call reads the whole DCB, so a common order is GetCommState to fill one,
        /// change the needed fields, then SetCommState.
        /// </summary>
        [DllImport("kernel32", EntryPoint="SetCommState", SetLastError=true)]
        public static extern unsafe bool SetCommStateXP(int handle, DCB* dcb);

        [DllImport("coredll", EntryPoint="SetCommState", SetLastError=true)]
        public static extern unsafe bool SetCommStateCE(int handle, DCB* dcb);

        [DllImport("kernel32", EntryPoint="GetCommState", SetLastError=true)]
        public static extern unsafe bool GetCommStateXP(int handle, DCB* dcb);

        [DllImport("coredll", EntryPoint="GetCommState", SetLastError=true)]
        public static extern unsafe bool GetCommStateCE(int handle, DCB* dcb);

        /// <summary>
        /// Returns the Win32 BOOL as an int, nonzero on success. With overlapped null the call
        /// blocks until it finishes or a timeout set by SetCommTimeouts ends it, and
        /// numBytesWritten tells how many bytes went out.
        /// </summary>
        [DllImport("kernel32", EntryPoint="WriteFile", SetLastError=true)]
        public static extern unsafe int WriteFileXP(int handle, sbyte* bytes, int numBytesToWrite, int* numBytesWritten, void* overlapped);

        [DllImport("coredll", EntryPoint="WriteFile", SetLastError=true)]
        public static extern unsafe int WriteFileCE(int handle, sbyte* bytes, int numBytesToWrite, int* numBytesWritten, void* overlapped);

        /// <summary>
        /// A read that times out still returns nonzero, with numBytesRead below the requested
        /// count, possibly 0.
        /// </summary>
        [DllImport("kernel32", EntryPoint="ReadFile", SetLastError=true)]
        public static extern unsafe int ReadFileXP(int handle, sbyte* bytes, int numBytesToRead, int* numBytesRead, void* overlapped);

        [DllImport("coredll", EntryPoint="ReadFile", SetLastError=true)]
        public static extern unsafe int ReadFileCE(int handle, sbyte* bytes, int numBytesToRead, int* numBytesRead, void* overlapped);

        [DllImport("kernel32", EntryPoint="CloseHandle", SetLastError=true)]
        public static extern bool CloseHandleXP(int handle);

        [DllImport("coredll", EntryPoint="CloseHandle", SetLastError=true)]
        public static extern bool CloseHandleCE(int handle);

        /// <summary>
        /// Milliseconds since system start as a uint, which wraps after about 49.7 days. A
        /// difference of two readings taken in uint arithmetic stays correct across one wrap.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetTickCount", CharSet=CharSet.Auto)]
        public static extern uint GetTickCountCE();

        /// <summary>
        /// Each gt_ wrapper passes its arguments straight to System.Math, angles in radians. Here a
        /// is the y and b the x argument, so gt_atan2(1, 1) is pi/4.
        /// </summary>
        public static double
        gt_atan2(double a, double b)
        {
            return Math.Atan2(a, b);
        }


        public static double
        gt_cos(double a)
        {
            return Math.Cos(a);
        }


        public static double
        gt_sin(double a)
        {
            return Math.Sin(a);
        }


        public static double
        gt_sqrt(double a)
        {
            return Math.Sqrt(a);
        }


        public static double
        gt_pow(double a, double b)
        {
            return Math.Pow(a, b);
        }


        public static double
        gt_exp(double a)
        {
            return Math.Exp(a);
        }


        public static double
        gt_atan(double a)
        {
            return Math.Atan(a);
        }


        public static double
        gt_tan(double a)
        {
            return Math.Tan(a);
        }


        public static double
        gt_asin(double a)
        {
            // An argument outside -1 to 1 gives NaN, as Math.Asin does.
            return Math.Asin(a);
        }


        /// <summary>
        /// Natural logarithm. An argument of 0 gives negative infinity and a negative argument
        /// gives NaN.
        /// </summary>
        public static double
        gt_log(double a)
        {
            return Math.Log(a);
        }

    }

    /// <summary>
    /// Win32 DCB (28 bytes): the settings of a serial port. Flags holds the bit fields, from bit 0:
    /// fBinary, fParity, fOutxCtsFlow, fOutxDsrFlow, fDtrControl (2 bits), fDsrSensitivity,
    /// fTXContinueOnXoff, fOutX, fInX, fErrorChar, fNull, fRtsControl (2 bits), fAbortOnError.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct DCB {
        /// <summary>
        /// Size of the struct in bytes, 28 with this layout.
        /// </summary>
        public uint DCBlength;
        public uint BaudRate;
        /// <summary>
        /// For example, fBinary alone is 0x1. fDtrControl occupies bits 4 and 5, so value 1 there
        /// is 0x10, and fRtsControl value 1 in bits 12 and 13 is 0x1000.
        /// </summary>
        public uint Flags;
        /// <summary>
        /// Reserved by Win32 and kept zero.
        /// </summary>
        public ushort wReserved;
        public ushort XonLim;
        public ushort XoffLim;
        public byte ByteSize;
        /// <summary>
        /// 0 none, 1 odd, 2 even, 3 mark, 4 space.
        /// </summary>
        public byte Parity;
        /// <summary>
        /// 0 one stop bit, 1 one and a half, 2 two.
        /// </summary>
        public byte StopBits;
        public sbyte XonChar;
        public sbyte XoffChar;
        public sbyte ErrorChar;
        public sbyte EofChar;
        public sbyte EvtChar;
        /// <summary>
        /// Brings the struct to its 28 bytes.
        /// </summary>
        public ushort wReserved1;
    }

    /// <summary>
    /// Win32 COMMTIMEOUTS, in milliseconds; 0 leaves a timeout unused.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct COMMTIMEOUTS {
        /// <summary>
        /// Longest gap allowed between two bytes of one read. MAXDWORD here, with both ReadTotal
        /// fields 0, makes ReadFile return at once with whatever is buffered.
        /// </summary>
        public uint ReadIntervalTimeout;
        /// <summary>
        /// A read's total limit is this multiplier times the bytes asked for, plus
        /// ReadTotalTimeoutConstant. For example, 10 and 500 give 500 + 10 × 64 = 1140 ms for a
        /// 64-byte read.
        /// </summary>
        public uint ReadTotalTimeoutMultiplier;
        public uint ReadTotalTimeoutConstant;
        /// <summary>
        /// Writes use the same rule: this times the bytes written, plus WriteTotalTimeoutConstant.
        /// </summary>
        public uint WriteTotalTimeoutMultiplier;
        public uint WriteTotalTimeoutConstant;
    }
