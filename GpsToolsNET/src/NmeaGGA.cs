/*
 * Gives callers one parsed GGA sentence. Every property reads the wrapped gtNmeaGGA, and
 * m_check_err then throws that object's error text when its error number is nonzero, so a failed
 * read never returns a value.
 */
using System;

namespace GpsToolsNET {
	public class NmeaGGA {
		private gtNmeaGGA m_pNmeaGGA;

		// Public members  -------------------------------------------------------
		public Position Position {
			get {
				// The sentence hands out a copy, so changing the returned Position leaves the
				// sentence's own position untouched.
				gtPosition pPosition = m_pNmeaGGA.GetPosition();

				m_check_err();

				return new Position(pPosition);
			}
		}	// Position

		/// <summary>
		/// True when the GGA fix quality field is above 0.
		/// </summary>
		public bool Valid {
			get {
				bool Valid = m_pNmeaGGA.GetValid();

				m_check_err();

				return Valid;
			}
		}	// Valid

		public DateTime UTC {
			get {
				gtDate pUTC = m_pNmeaGGA.GetUTC();

				m_check_err();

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

		public Int16 SatellitesInView {
			get {
				Int16 Value = m_pNmeaGGA.GetSatellitesInView();

				m_check_err();

				return Value;
			}
		}	// SatellitesInView

		public double HDOP {
			get {
				double Value = m_pNmeaGGA.GetHDOP();

				m_check_err();

				return Value;
			}
		}	// HDOP

		// Internal Stuff  -------------------------------------------------------
		internal NmeaGGA(gtNmeaGGA p) {
			m_pNmeaGGA = p;
		}	// NmeaGGA

		private unsafe void m_check_err() {
			if (m_pNmeaGGA.GetErrNum() != 0)
				throw new Exception(new string(m_pNmeaGGA.GetErrDesc()));
		}	// m_check_err
	}
}
