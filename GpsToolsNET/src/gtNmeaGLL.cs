using System.Runtime.InteropServices;

namespace GpsToolsNET {
	/// <summary>
	/// Stored GLL values, read through getters that clear the error.
	/// </summary>
	internal class gtNmeaGLL : gtObject {
		/// <summary>
		/// From a GLL sentence: position, time and status ('A' valid); the position is moved into
		/// datum datum_inx.
		/// </summary>
		public gtNmeaGLL(gtNmeaSentence sentence, short datum_inx) {
			m_pPosition = new gtPosition(sentence.GetField(1), sentence.GetField(2),
				sentence.GetField(3), sentence.GetField(4), 0, 0, datum_inx);
			m_UTC = sentence.GetFieldDouble(5);
			m_pDate = new gtDate(sentence.GetField(5), null);
			m_Valid = sentence.GetFieldChar(6) == 'A';
		}	// gtNmeaGLL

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
		public gtDate GetUTC() {
			m_clear_err();

			return m_pDate;
		}	// GetUTC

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
