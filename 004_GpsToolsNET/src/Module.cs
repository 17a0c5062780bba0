using System;
using System.Runtime.InteropServices;

    /// <summary>
    /// Thin wrappers over native serial-port calls and the Math functions used by the coordinate
    /// code. Each Win32 call has an XP form bound to kernel32 and a CE form bound to coredll, so
    /// the caller picks the pair that matches the platform it runs on.
    /// </summary>
    class Module {

        /// <summary>
        /// Handles are passed as int on both platforms. CharSet.Auto marshals the file name as
        /// Unicode on NT-based Windows and on CE.
        /// </summary>
        [DllImport("kernel32", EntryPoint="CreateFile", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern unsafe int CreateFileXP(string lpFileName, int dwDesiredAccess, int dwShareMode, void* securityAttrs, int dwCreationDisposition, int dwFlagsAndAttributes, void* hTemplateFile);

        [DllImport("coredll", EntryPoint="CreateFile", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern unsafe int CreateFileCE(string lpFileName, int dwDesiredAccess, int dwShareMode, void* securityAttrs, int dwCreationDisposition, int dwFlagsAndAttributes, void* hTemplateFile);

        /// <summary>
        /// Takes the port handle and a flags word. It returns false on failure, and because
        /// SetLastError is set, the cause can be read with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", EntryPoint="PurgeComm", SetLastError=true)]
        public static extern bool PurgeCommXP(int __unnamed000, int __unnamed001);

        [DllImport("coredll", EntryPoint="PurgeComm", SetLastError=true)]
        public static extern bool PurgeCommCE(int __unnamed000, int __unnamed001);

        [DllImport("kernel32", EntryPoint="EscapeCommFunction", SetLastError=true)]
        public static extern bool EscapeCommFunctionXP(int __unnamed000, int __unnamed001);

        [DllImport("coredll", EntryPoint="EscapeCommFunction", SetLastError=true)]
        public static extern bool EscapeCommFunctionCE(int __unnamed000, int __unnamed001);

        /// <summary>
        /// The COMMTIMEOUTS pointer must refer to pinned or stack memory for the whole call, which
        /// is why these imports are unsafe.
        /// </summary>
        [DllImport("kernel32", EntryPoint="SetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool SetCommTimeoutsXP(int __unnamed000, COMMTIMEOUTS* __unnamed001);

        [DllImport("coredll", EntryPoint="SetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool SetCommTimeoutsCE(int __unnamed000, COMMTIMEOUTS* __unnamed001);

        [DllImport("kernel32", EntryPoint="GetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool GetCommTimeoutsXP(int __unnamed000, COMMTIMEOUTS* __unnamed001);

        [DllImport("coredll", EntryPoint="GetCommTimeouts", SetLastError=true)]
        public static extern unsafe bool GetCommTimeoutsCE(int __unnamed000, COMMTIMEOUTS* __unnamed001);

        /// <summary>
        /// The DCB is read with GetCommState, changed, and written back, so that fields the caller
        /// does not touch keep the driver's current values.
        /// </summary>
        [DllImport("kernel32", EntryPoint="SetCommState", SetLastError=true)]
        public static extern unsafe bool SetCommStateXP(int __unnamed000, DCB* __unnamed001);

        [DllImport("coredll", EntryPoint="SetCommState", SetLastError=true)]
        public static extern unsafe bool SetCommStateCE(int __unnamed000, DCB* __unnamed001);

        [DllImport("kernel32", EntryPoint="GetCommState", SetLastError=true)]
        public static extern unsafe bool GetCommStateXP(int __unnamed000, DCB* __unnamed001);

        [DllImport("coredll", EntryPoint="GetCommState", SetLastError=true)]
        public static extern unsafe bool GetCommStateCE(int __unnamed000, DCB* __unnamed001);

        /// <summary>
        /// Returns nonzero on success. The count actually written is stored through the int pointer
        /// and can be smaller than requested.
        /// </summary>
        [DllImport("kernel32", EntryPoint="WriteFile", SetLastError=true)]
        public static extern unsafe int WriteFileXP(int handle, sbyte* bytes, int numBytesToWrite, int* numBytesWritten, void* overlapped);

        [DllImport("coredll", EntryPoint="WriteFile", SetLastError=true)]
        public static extern unsafe int WriteFileCE(int handle, sbyte* bytes, int numBytesToRead, int* numBytesWritten, void* overlapped);

        /// <summary>
        /// ReadFile can return success with zero bytes read when the port's timeouts expire.
        /// Callers must check the count, not only the return value.
        /// </summary>
        [DllImport("kernel32", EntryPoint="ReadFile", SetLastError=true)]
        public static extern unsafe int ReadFileXP(int handle, sbyte* bytes, int numBytesToRead, int* numBytesRead, void* overlapped);

        [DllImport("coredll", EntryPoint="ReadFile", SetLastError=true)]
        public static extern unsafe int ReadFileCE(int handle, sbyte* bytes, int numBytesToRead, int* numBytesRead, void* overlapped);

        [DllImport("kernel32", EntryPoint="CloseHandle", SetLastError=true)]
        public static extern bool CloseHandleXP(int __unnamed000);

        [DllImport("coredll", EntryPoint="CloseHandle", SetLastError=true)]
        public static extern bool CloseHandleCE(int __unnamed000);

        /// <summary>
        /// Only a CE binding is declared. It counts milliseconds since boot and wraps after about
        /// 49.7 days, so elapsed times must be taken as unsigned differences.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetTickCount", CharSet=CharSet.Auto)]
        public static extern uint GetTickCountCE();

        /// <summary>
        /// The gt_ math helpers forward straight to System.Math, so angles are in radians and
        /// domain errors give NaN instead of throwing.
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


        /// <summary>
        /// Returns NaN when the argument is outside -1 to 1. Inputs that drift past those limits
        /// through rounding are not clamped here.
        /// </summary>
        public static double
        gt_asin(double a)
        {
            return Math.Asin(a);
        }


        /// <summary>
        /// Natural logarithm. An argument of zero gives negative infinity, and a negative argument
        /// gives NaN.
        /// </summary>
        public static double
        gt_log(double a)
        {
            return Math.Log(a);
        }

    }
