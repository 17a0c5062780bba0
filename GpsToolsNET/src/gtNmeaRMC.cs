/*
 * Holds the values of one RMC sentence, read once from its fields in the constructor, and hands
 * them out through getters that each clear the error state first. The position and date are owned
 * objects that Destroy gives back, while speed is converted only when requested.
 */
using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	internal class gtNmeaRMC : gtObject {
		/// <summary>
		/// From an RMC sentence: time and date, status ('A' valid), position, speed in knots,
		/// heading and magnetic variation (west negative); the position is moved into datum
		/// datum_inx.
		/// </summary>
		public gtNmeaRMC(gtNmeaSentence sentence, Int16 datum_inx) {
			m_UTC = sentence.GetFieldDouble(1);
			// Time from field 1 and date from field 9 make one gtDate, unlike GGA and GLL, which
			// pass no date.
			m_pDate = new gtDate(sentence.GetField(1), sentence.GetField(9));
			m_Valid = sentence.GetFieldChar(2) == 'A';
			m_pPosition = new gtPosition(sentence.GetField(3), sentence.GetField(4),
				sentence.GetField(5), sentence.GetField(6), 0, 0, datum_inx);
			m_ground_speed = sentence.GetFieldDouble(7);
			m_Heading = sentence.GetFieldDouble(8);
			m_MagneticVariation = sentence.GetFieldDouble(10);
			// A 'W' in field 11 makes the variation negative: 3.1 with W becomes -3.1.
			if (sentence.GetFieldChar(11) == 'W')
				m_MagneticVariation = -m_MagneticVariation;
		}	// gtNmeaRMC

		public override void Destroy() {
			// Destroy runs only when Release returns 0; nulling the field makes a repeated Destroy
			// skip it.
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
		public unsafe double GetGroundSpeed(Int16 frm) {
			m_clear_err();

			// An out-of-range frm sets error 10003 and returns 0 instead of a speed.
			if (frm > 3 || frm < 0) {
				m_err_num = 10003;
				m_err_desc = Module.ERRMSG_INVALID_ARGUMENT;
				return 0;
			}

			double speed = 0;
			switch (frm) {
				case 0:
					speed = m_ground_speed;
					break;
				case 1:
					speed = m_ground_speed * 0.51444341959472;
					break;
				case 2:
					speed = m_ground_speed * 1.85199631054099;
					break;
				case 3:
					speed = m_ground_speed * 1.1507771555;
					break;
			}
			return speed;
		}	// GetGroundSpeed

		/// <summary>
		/// The stored gtDate itself is returned, not a copy, unlike GetPosition.
		/// </summary>
		public gtDate GetUTC() {
			m_clear_err();

			return m_pDate;
		}	// GetUTC

		public bool GetValid() {
			m_clear_err();

			return m_Valid;
		}	// GetValid

		public double GetHeading() {
			m_clear_err();
			return m_Heading;
		}	// GetHeading

		public double GetMagneticVariation() {
			m_clear_err();

			return m_MagneticVariation;
		}	// GetMagneticVariation

		public gtPosition GetPosition() {
			m_clear_err();

			return new gtPosition(m_pPosition);
		}	// GetPosition

		// Private stuff --------------------------------------------
		private double m_ground_speed;
		private double m_UTC;
		private bool m_Valid;
		private double m_Heading;
		private double m_MagneticVariation;
		private gtPosition m_pPosition;
		private gtDate m_pDate;
	}
}
