/*
 * Exposes one position fix from the engine: each property asks the wrapped gtGpsFix for a value,
 * calls m_check_error, then converts the value to a .NET type.
 */
using System;

namespace GpsToolsNET {
	public partial class GpsFix {
		private gtGpsFix m_pGpsFix;

		// Properties  -----------------------------------------------------------
		public Position Position {
			get {
				gtPosition pPosition = m_pGpsFix.GetPosition();

				m_check_error();

				return new Position(pPosition);
			}
		}	// Position

		public DateTime UTC {
			get {
				gtDate pUTC = m_pGpsFix.GetUTC();

				m_check_error();

				// A Year of 0 keeps only the time of day, placed on 1 January of year 1; for
				// example, 12:35:19.250 becomes 0001-01-01 12:35:19.250.
				if (pUTC.Year != 0)
					return new DateTime(
						pUTC.Year,
						pUTC.Month,
						pUTC.Day,
						pUTC.Hour,
						pUTC.Minute,
						pUTC.Second,
						pUTC.MilliSecond
					);
						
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

		public Int32 FixType {
			get {
				Int32 Value = m_pGpsFix.GetFixType();

				m_check_error();

				return Value;
			}
		}	// FixType

		// Internal stuff  -------------------------------------------------------
		internal GpsFix(gtGpsFix pGpsFix) {
			m_pGpsFix = pGpsFix;
		}	// GpsFix
	}
}
