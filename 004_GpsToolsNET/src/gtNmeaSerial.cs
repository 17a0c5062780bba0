using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	internal partial class gtNmeaSerial : gtObject {
		// -------------------------
		// NMEA functions
		// -------------------------

		// run the NMEA data processing
		public Int16 Run(gtEvent event_to_cancel, Int16 com_port) {
			// Before a port is open, each call runs autodetection; the result becomes the state.
			m_clear_err();

			// autodetection phase
			if (m_pSerial == null) {
				m_last_cmd = m_autodetect(event_to_cancel, com_port);
				return m_last_cmd;
			}

		 	// State 3 moves to 4 once without reading a sentence.
		 	if (m_last_cmd == 3) {
				m_last_cmd = 4;
				return m_last_cmd;
			}

			m_last_cmd = m_read_sentence(event_to_cancel);

			// return the state of the automat
			return m_last_cmd;
		}	// Run

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool OpenPort(Int16 port, Int32 baud_rate) {
			m_clear_err();

			// Any port already open is closed first, so a failed open leaves none.
			Close();
			gtSerial p_serial = new gtSerial();
			bool opened = p_serial.Open(port);
			// The port only counts as open if opening and setting the baud rate both succeed; on
			// failure the new port's error is copied here.
			if (opened == false ||
				p_serial.SetBaudRate(baud_rate) == false) {
				if (opened)
					p_serial.Close();
				m_err_num = p_serial.GetErrNum();
				m_err_desc = p_serial.GetErrDesc();
				p_serial.__dtor();
				return false;
			}

			this.ComPort = port;
			this.BaudRate = baud_rate;
			m_pSerial = p_serial;
			// A new parser is made on every open, so stale buffered bytes are dropped.
			this.pNmeaParser = new gtNmeaParser();
			m_auto_connected = false;

			return true;
		}	// OpenPort

		// For Overriding purposes
		public override unsafe void Close() {
			m_clear_err();

			// A zero timer makes ValidNmea report false after closing.
			m_conn_timer = 0; // Clear the timer !!!
			m_auto_connected = false;

			// The port and write buffer are freed under the lock so that a writer never sees one
			// half-released.
			Lock();

			if (m_pSerial != null) {
				// Destroyed only when the last reference is released.
				if (m_pSerial.Release() == 0)
					m_pSerial.__dtor();
				m_pSerial = null;
			}

			Module.delete(m_write_buf);
			m_write_buf = null;

			Unlock();

			if (pNmeaParser != null) {
				if (pNmeaParser.Release() == 0)
					pNmeaParser.__dtor();
				pNmeaParser = null;
			}
		}	// Close
		// End for Overriding purposes

		public void SetBaudRate(Int32 baud_rate) {
			m_clear_err();

			// Pending commands go out at the old rate before the rate changes.
			Flush();

			if (m_pSerial != null &&
				m_pSerial.SetBaudRate(baud_rate))
				this.BaudRate = baud_rate;
		}	// SetBaudrate

		[return: MarshalAs(UnmanagedType.U1)]
		public bool ValidNmea() {
			m_clear_err();

			// A nonzero timer means valid NMEA is still arriving.
			return (m_conn_timer != 0);
		}	// ValidNmea

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Write(gtString pString) {
			m_clear_err();

			Int32 i;
			sbyte* buf;

			Int32 len = pString.Len();
			// A temporary copy, freed once it has been queued.
			buf = (sbyte*) Module.@new((uint) len);
			for (i = 0; i < len; i++)
				buf[i] = pString.GetChar(i);

			Write(buf, len);
			Module.delete(buf);

			return true;
		}	// Write

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Write(sbyte* buf, Int32 len) {
			m_clear_err();

			Lock();
			// Without an open port the command is refused and false is returned.
			if (m_pSerial == null) {
				Unlock();
				return false;
			}

			// If the buffer has grown too long clear it. Commands
			// get lost, I don't care.
			if (m_write_len > 2048) {
				Module.delete(m_write_buf);
				m_write_buf = null;
			}

			// clear the buffers, if empty
			if (m_write_buf == null)
				m_write_len = 0;

			// create a new buffer
			Int32 new_write_len = m_write_len + len;
			// The buffer grows by reallocating and copying the old contents; the counters are
			// Int16, so they assume the queue stays far below 32768 bytes.
			sbyte* new_buf = (sbyte*) Module.@new((uint) new_write_len);

			// copy data into new buffer
			Int16 i;
			for (i = 0; i < m_write_len; i++)
				new_buf[i] = m_write_buf[i];

			// append the new commmand
			for (i = 0; i < len; i++)
				new_buf[m_write_len + i] = buf[i];
			m_write_len = new_write_len;

			// free the old buffer
			Module.delete(m_write_buf);
			m_write_buf = null;
			m_write_buf = new_buf;

			Unlock();

			return true;
		}	// Write

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Flush() {
			m_clear_err();

			gtEvent event1 = new gtEvent();
			Lock();
			// Waits in 200 ms steps until the queue is drained; the lock is released while waiting
			// so the drainer can run.
			if (m_write_buf != null) {
				do {
					Unlock();
					event1.WaitTimeout(200);
					Lock();
				} while (m_write_buf != null);
			}
			Unlock();
			// Has no timeout: with the port stalled and the queue never emptied, this never
			// returns.
			event1.__dtor();

			return true;
		}	// Flush

		// Public stuff ---------------------------------------------
		public Int32 BaudRate;
		public Int16 ComPort;
		public gtNmeaParser pNmeaParser;

		// Private stuff --------------------------------------------
		private gtSerial m_pSerial;
		private Int16 m_last_cmd;
		private Int16 m_conn_timer;
		private bool m_auto_connected;
		private unsafe sbyte* m_write_buf;
		private Int32 m_write_len;
	}
}
