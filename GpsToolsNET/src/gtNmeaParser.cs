using System;

namespace GpsToolsNET {
	/// <summary>
	/// Ring buffer of 512 bytes; the start and end counters only grow and are always taken modulo
	/// 512.
	/// </summary>
	internal class gtNmeaParser : gtObject {
		public gtNmeaParser() {
			m_buf = new sbyte[512];
			m_buf_start = 0;
			m_buf_end = 0;
			m_sentence_start = 0;
			m_sentence_end = 0;
		}	// gtNmeaParser

		/// <summary>
		/// The sentence that the last successful Parse found, from '$' up to the checksum, without
		/// CR LF; null when none was found.
		/// </summary>
		public gtNmeaSentence ReadSentence() {
			m_clear_err();

			if (m_sentence_start == m_sentence_end)
				return null;

			Int16 len = m_sentence_len();
			char[] text = new char[len];
			for (Int16 i = 0; i < len; i++)
				text[i] = (char) (byte) m_buf[(m_sentence_start + i) % 512];

			gtString str = new gtString(new string(text));
			gtNmeaSentence sentence = new gtNmeaSentence(str);
			if (str.Release() == 0)
				str.Destroy();
			return sentence;
		}	// ReadSentence

		public unsafe bool Parse() {
			m_clear_err();

			UInt16 inx = this.m_buf_start;
			sbyte curr, last;
			int i;
		
			// Bytes before a '$' are skipped; the loop stops once start catches up with end.
			while (m_buf_start % 512 != m_buf_end % 512) {
				// Check if we are at a beginning of a sentence
				if (m_buf[this.m_buf_start % 512] != '$') {
					this.m_buf_start++;
					continue;
				}
				// Look out for a CR and a LF
				else {
					inx = this.m_buf_start;
					last = 0;
					while (true) {
						i = inx % 512;
						// Reaching the write end before CR LF leaves the sentence incomplete;
						// start stays on the '$' so it is scanned again after more bytes arrive.
						if (i == this.m_buf_end % 512)
							return false;
						curr = m_buf[i];
						// Sentence end ?
						if (last == 13 && curr == '\n')
							break;
						// Maybe begin of next sentence ?
						if (curr == '$') {
							// A later '$' restarts the sentence there, dropping a fragment that
							// had no line end.
							this.m_buf_start = inx;
						}
						inx++;
						last = curr;
					}
					// End of sentence, now check if the checksum
					// is correct.
					if (m_check_checksum((short) this.m_buf_start) == false) {
						// A sentence with a bad checksum is skipped, including its CR LF.
						this.m_buf_start = (UInt16) (inx + 1);
						continue;
					}

					this.m_sentence_start = m_buf_start;
					// The end lies one past the LF, so the stored length includes CR LF.
					this.m_sentence_end = (UInt16) (inx + 1);
					this.m_buf_start = this.m_sentence_end;

					return true;
				}
			}
			return false;
		}	// Parse

		public unsafe bool Write(gtString pString) {
			m_clear_err();

			bool Parse = false;

			Int16 len = pString.Len();
			for (Int16 i = 0; i < len; i++) {
				sbyte curr = pString.GetChar(i);
				// No overflow check: writing more than 512 unparsed bytes overwrites bytes not yet
				// read.
				m_buf[m_buf_end++ % 512] = curr;

				// End of sentence ?
				if (curr == '\n')
					Parse = true;
			}
			// True once any LF arrives, as a hint that Parse may find a sentence.
			return Parse;
		}	// Write

		public unsafe bool Write(sbyte* buf, Int32 len) {
			m_clear_err();

			bool Parse = false;

			for (int i = 0; i < len; i++) {
				// Received byte:
				sbyte curr = buf[i];

				// Write into the buffer
				m_buf[m_buf_end++ % 512] = curr;

				// End of sentence ?
				if (curr == '\n')
					Parse = true;
			}
			return Parse;
		}	// Write

		/// <summary>
		/// XOR of the bytes between '$' and '*', compared with two hex digits; e.g. "*4F" gives
		/// 4*16+15 = 79.
		/// </summary>
		private bool m_check_checksum(Int16 inx) {
			// Starts after '$', so the '$' is not part of the checksum.
			UInt16 i = (UInt16)(inx + 1);

			sbyte curr;
			int idx;
                        sbyte checksum = 0;

			idx = i % 512;
			curr = m_buf[idx];
			i++;
			while (curr != '*') {
				// check for malformbed sentence
				if (curr == '\r')
					return false;

				checksum ^= curr;

				idx = i % 512;
				curr = m_buf[idx];
				i++;
			}
			// Two character hex format
			int idx0 = i % 512;
			int idx1 = (i + 1) % 512;
			int number0, number1;
			// Only uppercase hex digits decode correctly; lowercase ones give a wrong value.
			if (m_buf[idx0] >= '0' && m_buf[idx0] <= '9')
				number0 = m_buf[idx0] - '0';
			else
				number0 = m_buf[idx0] - 'A' + 10;

			if (m_buf[idx1] >= '0' && m_buf[idx1] <= '9')
				number1 = m_buf[idx1] - '0';
			else
				number1 = m_buf[idx1] - 'A' + 10;

			if (checksum == (sbyte)(number0 * 16 + number1))
				return true;

			return false;
		}	// m_check_checksum

		// Functions to access the buffer  -------------------------
		private Int16 m_sentence_len() {
			// Length without CR LF; e.g. start 500 and end 10 gives 10-500+512-2 = 20.
			Int16 idx0 = (Int16)(m_sentence_start % 512);
			Int16 idx1 = (Int16)(m_sentence_end % 512);

			if (idx1 > idx0)
				return (Int16)(idx1 - idx0 - 2);

			return (Int16)(idx1 - idx0 + 512 - 2);
		}	// m_sentence_len

		// Private stuff --------------------------------------------
		private sbyte[] m_buf;
		private UInt16 m_buf_end;
		private UInt16 m_sentence_end;
		private UInt16 m_buf_start;
		private UInt16 m_sentence_start;
	}
}
