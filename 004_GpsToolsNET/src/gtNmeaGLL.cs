using System.Runtime.InteropServices;

namespace GpsToolsNET {
	/// <summary>
	/// Stored GLL values, read through getters that clear the error.
	/// </summary>
	internal class gtNmeaGLL : gtObject {
		// -------------------------
		// General functions
		// -------------------------
		public gtDate GetUTC() {
			m_clear_err();

			return m_pDate;
		}	// GetUTC

		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetValid() {
			m_clear_err();

			return m_Valid;
		}	// GetValid

		public gtPosition GetPosition() {
			m_clear_err();

			// A new position built from the stored one is returned on each call.
			return new gtPosition(m_pPosition);
		}	// GetPosition

		// Private stuff --------------------------------------------
		private double m_UTC;
		private bool m_Valid;
		private gtPosition m_pPosition;
		private gtDate m_pDate;
	}
}
