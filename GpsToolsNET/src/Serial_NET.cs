using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	/// <summary>
	/// Serial port calls go to the CE or the XP function set, chosen by m_compact.
	/// </summary>
	internal class gtSerial : gtObject {
		public gtSerial() {
			m_handle = 0;
			m_last_error = 0;
			// Module's coredll imports apply only on Windows CE.
			m_compact = (Environment.OSVersion.Platform == PlatformID.WinCE);
		}

		// Opens the port with reads that wait at most READ_TIMEOUT ms.
		public unsafe bool Open(Int16 port) {
			m_clear_err();

			Close();
			// CE names a port "COM1:"; Windows reaches every port, also above 9, as "\\.\COM10".
			string name;
			if (m_compact)
				name = "COM" + port + ":";
			else
				name = "\\\\.\\COM" + port;
			Int32 handle = CreateFile(name,
										unchecked((Int32) 0xC0000000),	// GENERIC_READ | GENERIC_WRITE
										0,
										null,
										3,	// OPEN_EXISTING
										0,
										null
									);
			if (handle == -1 || handle == 0) {
				m_last_error = Marshal.GetLastWin32Error();
				m_set_err(10002, Module.ERRMSG_FAILED_TO_OPEN_PORT);
				return false;
			}
			m_handle = handle;

			// ReadFile returns once the buffer is full or READ_TIMEOUT ms have passed; writes give
			// up after a second.
			COMMTIMEOUTS timeouts;
			if (GetCommTimeouts(m_handle, &timeouts)) {
				timeouts.ReadIntervalTimeout = 0;
				timeouts.ReadTotalTimeoutMultiplier = 0;
				timeouts.ReadTotalTimeoutConstant = READ_TIMEOUT;
				timeouts.WriteTotalTimeoutMultiplier = 0;
				timeouts.WriteTotalTimeoutConstant = 1000;
				if (SetCommTimeouts(m_handle, &timeouts)) {
					// Stale bytes are dropped and DTR raised, which some receivers take as power.
					PurgeComm(m_handle, 0x0004 | 0x0008);	// PURGE_TXCLEAR | PURGE_RXCLEAR
					EscapeCommFunction(m_handle, 5);	// SETDTR
					return true;
				}
			}
			m_last_error = Marshal.GetLastWin32Error();
			Close();
			m_set_err(10002, Module.ERRMSG_FAILED_TO_OPEN_PORT);
			return false;
		}	// Open

		// 8 data bits, no parity, one stop bit, as NMEA 0183 sends; other settings stay as they are.
		public unsafe bool SetBaudRate(Int32 baud_rate) {
			m_clear_err();

			DCB dcb;
			dcb.DCBlength = (uint) sizeof(DCB);
			if (GetCommState(m_handle, &dcb)) {
				dcb.BaudRate = (uint) baud_rate;
				dcb.ByteSize = 8;
				dcb.Parity = 0;		// NOPARITY
				dcb.StopBits = 0;	// ONESTOPBIT
				if (SetCommState(m_handle, &dcb))
					return true;
			}
			m_last_error = Marshal.GetLastWin32Error();
			m_set_err(10002, Module.ERRMSG_FAILED_TO_SET_BAUDRATE);
			return false;
		}	// SetBaudRate

		// Returns the bytes read into buf, 0 when none came within the timeout, -1 on an error.
		public unsafe Int32 Read(sbyte* buf, Int32 len) {
			m_clear_err();

			Int32 read = 0;
			if (ReadFile(m_handle, buf, len, &read, null) == 0) {
				m_last_error = Marshal.GetLastWin32Error();
				m_set_err(10002, Module.ERRMSG_FAILED_TO_READ_PORT);
				return -1;
			}
			return read;
		}	// Read

		// Writes all len bytes; false on an error or when the port takes no more within its timeout.
		public unsafe bool Write(sbyte* buf, Int32 len) {
			m_clear_err();

			Int32 written;
			while (len > 0) {
				written = 0;
				if (WriteFile(m_handle, buf, len, &written, null) == 0 || written == 0) {
					m_last_error = Marshal.GetLastWin32Error();
					m_set_err(10002, Module.ERRMSG_FAILED_TO_WRITE_PORT);
					return false;
				}
				buf += written;
				len -= written;
			}
			return true;
		}	// Write

		// Win32 functions
		private unsafe int ReadFile(
			Int32 handle,
			sbyte* bytes,
			Int32 numBytesToRead,
			Int32* numBytesRead,
			void* overlapped) {
		if(m_compact)
			return Module.ReadFileCE(handle,
											bytes,
											numBytesToRead,
											numBytesRead,
											overlapped
										);
		else
			return Module.ReadFileXP(handle,
											bytes,
											numBytesToRead,
											numBytesRead,
											overlapped
										);
		}	// ReadFile
		
		private unsafe int WriteFile(
			Int32 handle,
			sbyte* bytes,
			Int32 numBytesToWrite,
			Int32* numBytesWritten,
			void* overlapped
		) {
		if(m_compact)
			return Module.WriteFileCE(handle,
											bytes,
											numBytesToWrite,
											numBytesWritten,
											overlapped
										);
		else
			return Module.WriteFileXP(handle,
											bytes,
											numBytesToWrite,
											numBytesWritten,
											overlapped
										);
		}	// WriteFile

		private unsafe bool GetCommState(
			Int32 handle,
			DCB* dcb
		) {
		if(m_compact)
			return Module.GetCommStateCE(handle, dcb);
		else
			return Module.GetCommStateXP(handle, dcb);
		}	// GetCommState
	
		private unsafe bool SetCommState(
			Int32 handle,
			DCB* dcb
		) {
		if(m_compact)
			return Module.SetCommStateCE(handle, dcb);
		else
			return Module.SetCommStateXP(handle, dcb);
		}	// SetCommState
	
		private unsafe bool GetCommTimeouts(
			Int32 handle,
			COMMTIMEOUTS* timeouts
		) {
		if(m_compact)
			return Module.GetCommTimeoutsCE(handle, timeouts);
		else
			return Module.GetCommTimeoutsXP(handle, timeouts);
		}	// GetCommTimeouts
		
		private unsafe bool SetCommTimeouts(
			Int32 handle,
			COMMTIMEOUTS* timeouts
		) {
		if(m_compact)
			return Module.SetCommTimeoutsCE(handle, timeouts);
		else
			return Module.SetCommTimeoutsXP(handle, timeouts);
		}	// SetCommTimeouts

		private bool EscapeCommFunction(
			Int32 handle,
			Int32 func
		) {
		if(m_compact)
			return Module.EscapeCommFunctionCE(handle, func);
		else
			return Module.EscapeCommFunctionXP(handle, func);
		}	// EscapeCommFunction
	
		private bool PurgeComm(
			Int32 handle,
			Int32 flag
		) {
		if(m_compact)
			return Module.PurgeCommCE(handle, flag);
		else
			return Module.PurgeCommXP(handle, flag);
			
		}	// PurgeComm
		
		private bool CloseHandle(
			Int32 handle
		) {
		if(m_compact)
			return Module.CloseHandleCE(handle);
		else
			return Module.CloseHandleXP(handle);
		}	// CloseHandle

		private unsafe Int32 CreateFile(
			string lpFileName,
			Int32 dwDesiredAccess,
			Int32 dwShareMode,
			void* securityAttrs,
			Int32 dwCreationDisposition,
			Int32 dwFlagsAndAttributes,
			void* hTemplateFile
		) {
		if(m_compact)
			return Module.CreateFileCE(lpFileName, 
											dwDesiredAccess,
											dwShareMode,
											securityAttrs,
											dwCreationDisposition,
											dwFlagsAndAttributes,
											hTemplateFile
										);
		else
			return Module.CreateFileXP(lpFileName, 
											dwDesiredAccess,
											dwShareMode,
											securityAttrs,
											dwCreationDisposition,
											dwFlagsAndAttributes,
											hTemplateFile
										);
		}	// CreateFile

        // For Overriding purposes
        public override void Close() {
			m_clear_err();

			// A zero handle means already closed, so Close can be called twice.
			if (m_handle != 0) {
				CloseHandle(m_handle);
				// The handle is cleared so that a later Close does not close it again.
				m_handle = 0;
			}
		}	// Close
		// End For Overriding purposes

		// Local stuff
		private Int32 m_handle;
		private Int32 m_last_error;
		private bool m_compact;

		// The longest a ReadFile waits, in ms; gtNmeaSerial counts its timeouts in such reads.
		public const UInt32 READ_TIMEOUT = 100;
	}

	/// <summary>
	/// Wraps an AutoResetEvent, so one successful wait resets it.
	/// </summary>
	internal class gtEvent : gtObject {
		// Starts unsignalled.
		public gtEvent() {
			m_state = false;
			m_event = new System.Threading.AutoResetEvent(false);
		}
		public void Set() {
			m_event.Set();
		}
		public override void Destroy() {
			m_event.Close();
		}
		public bool WaitTimeout(Int32 timeout) {
			// True if signalled within timeout milliseconds, false when the timeout elapses.
			return m_event.WaitOne(timeout, false);
		}
		private bool m_state;
		private System.Threading.AutoResetEvent m_event;
	}
}
