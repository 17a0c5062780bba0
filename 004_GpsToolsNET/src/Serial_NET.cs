using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	/// <summary>
	/// Serial port calls go to the CE or the XP function set, chosen by m_compact.
	/// </summary>
	internal class gtSerial : gtObject {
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

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool GetCommState(
			Int32 handle,
			DCB* dcb
		) {
		if(m_compact)
			return Module.GetCommStateCE(handle, dcb);
		else
			return Module.GetCommStateXP(handle, dcb);
		}	// GetCommState
	
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool SetCommState(
			Int32 handle,
			DCB* dcb
		) {
		if(m_compact)
			return Module.SetCommStateCE(handle, dcb);
		else
			return Module.SetCommStateXP(handle, dcb);
		}	// SetCommState
	
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool GetCommTimeouts(
			Int32 handle,
			COMMTIMEOUTS* timeouts
		) {
		if(m_compact)
			return Module.GetCommTimeoutsCE(handle, timeouts);
		else
			return Module.GetCommTimeoutsXP(handle, timeouts);
		}	// GetCommTimeouts
		
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool SetCommTimeouts(
			Int32 handle,
			COMMTIMEOUTS* timeouts
		) {
		if(m_compact)
			return Module.SetCommTimeoutsCE(handle, timeouts);
		else
			return Module.SetCommTimeoutsXP(handle, timeouts);
		}	// SetCommTimeouts

		[return: MarshalAs(UnmanagedType.U1)]
		private bool EscapeCommFunction(
			Int32 handle,
			Int32 func
		) {
		if(m_compact)
			return Module.EscapeCommFunctionCE(handle, func);
		else
			return Module.EscapeCommFunctionXP(handle, func);
		}	// EscapeCommFunction
	
		[return: MarshalAs(UnmanagedType.U1)]
		private bool PurgeComm(
			Int32 handle,
			Int32 flag
		) {
		if(m_compact)
			return Module.PurgeCommCE(handle, flag);
		else
			return Module.PurgeCommXP(handle, flag);
			
		}	// PurgeComm
		
		[return: MarshalAs(UnmanagedType.U1)]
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
	}

	/// <summary>
	/// Wraps an AutoResetEvent, so one successful wait resets it.
	/// </summary>
	internal class gtEvent : gtObject {
		public void Set() {
			m_event.Set();
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public bool WaitTimeout(Int32 timeout) {
			// True if signalled within timeout milliseconds, false when the timeout elapses.
			return m_event.WaitOne(timeout, false);
		}
		private bool m_state;
		private System.Threading.AutoResetEvent m_event;
	}
}
