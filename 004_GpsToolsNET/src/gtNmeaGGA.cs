using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	/// <summary>
	/// Stored GGA values; getters clear the error and return fields without checks.
	/// </summary>
	internal class gtNmeaGGA : gtObject {
		// -------------------------
		// General functions
		// -------------------------
		[return: MarshalAs(UnmanagedType.U1)]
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
