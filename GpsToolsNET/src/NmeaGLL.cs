/*
 * Gives callers one parsed GLL sentence, with the same read-then-check pattern as NmeaGGA: a
 * nonzero error number on the wrapped gtNmeaGLL becomes an Exception carrying its text.
 */
using System;

namespace GpsToolsNET {
	public class NmeaGLL {
		private gtNmeaGLL m_pNmeaGLL;

		// Public members  -------------------------------------------------------
		public Position Position {
			get {
				gtPosition pPosition = m_pNmeaGLL.GetPosition();

				m_check_err();

				return new Position(pPosition);
			}
		}	// Position

		/// <summary>
		/// True only when the GLL status field is 'A'.
		/// </summary>
		public bool Valid {
			get {
				bool Valid = m_pNmeaGLL.GetValid();

				m_check_err();

				return Valid;
			}
		}	// Valid

		public DateTime UTC {
			get {
				gtDate pUTC = m_pNmeaGLL.GetUTC();

				m_check_err();

				// GLL carries no date, so the time of day lands on 1 January of year 1.
				return new DateTime(
					1,
					1,
					1,
					pUTC.Hour,
					pUTC.Minute,
					pUTC.Second,
					pUTC.MilliSecond
				);
			}
		}	// UTC

		// Internal Stuff  -------------------------------------------------------
		internal NmeaGLL(gtNmeaGLL p) {
			m_pNmeaGLL = p;
		}	// NmeaGLL

		private unsafe void m_check_err() {
			if (m_pNmeaGLL.GetErrNum() != 0)
				throw new Exception(new string(m_pNmeaGLL.GetErrDesc()));
		}	// m_check_err
	}
}
