using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	/// <summary>
	/// Stored GGA values; getters clear the error and return fields without checks.
	/// </summary>
	internal class gtNmeaGGA : gtObject {
		/// <summary>
		/// From a GGA sentence: time, position with altitude, fix quality (0 is no fix), satellites
		/// in use and HDOP; the position is moved into datum datum_inx.
		/// </summary>
		public gtNmeaGGA(gtNmeaSentence sentence, Int16 datum_inx) {
			m_UTC = sentence.GetFieldDouble(1);
			m_pDate = new gtDate(sentence.GetField(1), null);
			m_pPosition = new gtPosition(sentence.GetField(2), sentence.GetField(3),
				sentence.GetField(4), sentence.GetField(5),
				sentence.GetFieldDouble(9), sentence.GetFieldDouble(11), datum_inx);
			m_Valid = sentence.GetFieldDouble(6) > 0;
			m_SatellitesInView = (Int16) sentence.GetFieldDouble(7);
			m_HDOP = sentence.GetFieldDouble(8);
		}	// gtNmeaGGA

		public override void Destroy() {
			if (m_pPosition != null && m_pPosition.Release() == 0)
				m_pPosition.Destroy();
			m_pPosition = null;
			if (m_pDate != null && m_pDate.Release() == 0)
				m_pDate.Destroy();
			m_pDate = null;
		}	// Destroy

		// -------------------------
		// General functions
		// -------------------------
		public bool GetValid() {
			m_clear_err();

			return m_Valid;
		}	// GetValid

		public Int16 GetSatellitesInView() {
			m_clear_err();

			return m_SatellitesInView;
		}	// GetSatellitesInView

		public double GetHDOP() {
			m_clear_err();

			return m_HDOP;
		}	// GetHDOP

		public gtDate GetUTC() {
			m_clear_err();

			return m_pDate;
		}	// GetUTC

		public gtPosition GetPosition() {
			m_clear_err();

			// Position is returned as a new object built from the stored one, so callers get their
			// own instance.
			return new gtPosition(m_pPosition);
		}	// GetPosition

		// Private stuff --------------------------------------------
		private bool m_Valid;
		private Int16 m_SatellitesInView;
		private double m_HDOP;
		private double m_UTC;
		private gtPosition m_pPosition;
		private gtDate m_pDate;
	}
}
