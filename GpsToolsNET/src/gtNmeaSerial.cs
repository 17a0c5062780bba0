using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	internal partial class gtNmeaSerial : gtObject {
		public unsafe gtNmeaSerial() {
			// Write is called from other threads than the serial thread.
			MakeThreadSafe();
			BaudRate = 0;
			ComPort = 0;
			pNmeaParser = null;
			m_pSerial = null;
			m_last_cmd = 0;
			m_conn_timer = 0;
			m_auto_connected = false;
			m_write_buf = null;
			m_write_len = 0;
		}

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
				p_serial.Destroy();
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
					m_pSerial.Destroy();
				m_pSerial = null;
			}

			Module.delete(m_write_buf);
			m_write_buf = null;

			Unlock();

			if (pNmeaParser != null) {
				if (pNmeaParser.Release() == 0)
					pNmeaParser.Destroy();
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

		public bool ValidNmea() {
			m_clear_err();

			// A nonzero timer means valid NMEA is still arriving.
			return (m_conn_timer != 0);
		}	// ValidNmea

		public unsafe bool Write(gtString pString) {
			m_clear_err();

			Int32 i;
			sbyte* buf;

			Int32 len = pString.Len();
			// A temporary copy, freed once it has been queued.
			buf = (sbyte*) Module.@new((uint) len);
			for (i = 0; i < len; i++)
				buf[i] = pString.GetChar(i);

			bool written = Write(buf, len);
			Module.delete(buf);

			return written;
		}	// Write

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

		public unsafe bool Flush() {
			m_clear_err();

			gtEvent wait_event = new gtEvent();
			Lock();
			// Waits in 200 ms steps until the queue is drained; the lock is released while waiting
			// so the drainer can run.
			if (m_write_buf != null) {
				do {
					Unlock();
					wait_event.WaitTimeout(200);
					Lock();
				} while (m_write_buf != null);
			}
			Unlock();
			// Has no timeout: with the port stalled and the queue never emptied, this never
			// returns.
			wait_event.Destroy();

			return true;
		}	// Flush

		// Tries the port (every port from 1 to 16 with port 0) at every rate gtEngine.SetBaudRate
		// accepts, 4800 first as NMEA 0183 sends; in auto-detect mode the rate is not known here.
		// The first valid sentence within CONN_READS reads keeps the port open and returns 3, with
		// the sentence ready in pNmeaParser; 1 when the end event is set, 0 when nothing was found.
		private unsafe Int16 m_autodetect(gtEvent event_to_cancel, Int16 com_port) {
			sbyte* buf = stackalloc sbyte[READ_LEN];
			Int16 first = com_port, last = com_port;
			if (com_port == 0) {
				first = 1;
				last = 16;
			}

			for (Int16 port = first; port <= last; port++) {
				for (int rate = 0; rate < m_baud_rates.Length; rate++) {
					if (event_to_cancel.WaitTimeout(0))
						return 1;
					if (OpenPort(port, m_baud_rates[rate]) == false)
						continue;
					for (Int16 reads = 0; ; reads++) {
						if (pNmeaParser.Parse()) {
							m_auto_connected = true;
							m_conn_timer = CONN_READS;
							return 3;
						}
						if (reads == CONN_READS)
							break;
						if (event_to_cancel.WaitTimeout(0)) {
							Close();
							return 1;
						}
						Int32 len = m_pSerial.Read(buf, READ_LEN);
						if (len < 0)
							break;
						pNmeaParser.Write(buf, len);
					}
					Close();
				}
			}

			// Nothing found: the next round starts a second later, unless the end event comes.
			if (event_to_cancel.WaitTimeout(1000))
				return 1;
			return 0;
		}	// m_autodetect

		// Reads until a sentence is ready (4; 3 when it is the first after the port opened or data
		// was lost), sending the queued writes before each read. After CONN_READS reads without a
		// valid sentence the data counts as lost (2); a port found by auto-detection is then closed
		// so that Run detects it again. The end event closes the port and gives 1.
		private unsafe Int16 m_read_sentence(gtEvent event_to_cancel) {
			sbyte* buf = stackalloc sbyte[READ_LEN];

			while (true) {
				if (event_to_cancel.WaitTimeout(0)) {
					Close();
					return 1;
				}

				if (pNmeaParser.Parse()) {
					Int16 found = (Int16) (m_conn_timer == 0 ? 3 : 4);
					m_conn_timer = CONN_READS;
					return found;
				}

				if (m_conn_timer > 0) {
					m_conn_timer--;
					if (m_conn_timer == 0) {
						if (m_auto_connected)
							Close();
						return 2;
					}
				}

				Lock();
				if (m_write_buf != null) {
					m_pSerial.Write(m_write_buf, m_write_len);
					Module.delete(m_write_buf);
					m_write_buf = null;
					m_write_len = 0;
				}
				Unlock();

				Int32 len = m_pSerial.Read(buf, READ_LEN);
				if (len > 0)
					pNmeaParser.Write(buf, len);
				// A failing port is tried again no faster than its read timeout.
				else if (len < 0 && event_to_cancel.WaitTimeout((Int32) gtSerial.READ_TIMEOUT)) {
					Close();
					return 1;
				}
			}
		}	// m_read_sentence

		// Bytes taken per read; the parser's 512-byte ring holds them with an unfinished sentence.
		private const Int32 READ_LEN = 128;
		// Reads without a valid sentence before the data counts as lost: 2 s of READ_TIMEOUT.
		private const Int16 CONN_READS = 20;
		private static readonly Int32[] m_baud_rates = { 4800, 9600, 19200, 38400, 57600, 115200, 2400, 1200,
			600, 300, 110, 14400, 56000, 128000, 256000 };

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
