using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	internal class gtMovement : gtObject {
		/// <summary>
		/// From RMC (valid with status 'A') or VTG (valid when it carries a speed and its mode is
		/// not 'N'); speed in knots, heading in degrees true, magnetic variation east positive
		/// (for VTG the true less the magnetic track). Other sentences give invalid movement.
		/// </summary>
		public gtMovement(gtNmeaSentence sentence) {
			gtString speed;

			switch (sentence.GetCmd()) {
				case 1:
					m_Valid = sentence.GetFieldChar(2) == 'A';
					m_ground_speed = sentence.GetFieldDouble(7);
					m_Heading = sentence.GetFieldDouble(8);
					m_MagneticVariation = sentence.GetFieldDouble(10);
					if (sentence.GetFieldChar(11) == 'W')
						m_MagneticVariation = -m_MagneticVariation;
					break;
				case 6:
					speed = sentence.GetField(5);
					m_Valid = speed != null && speed.Len() > 0 && sentence.GetFieldChar(9) != 'N';
					m_ground_speed = sentence.GetFieldDouble(5);
					m_Heading = sentence.GetFieldDouble(1);
					if (sentence.GetFieldChar(1) != 0 && sentence.GetFieldChar(3) != 0) {
						m_MagneticVariation = m_Heading - sentence.GetFieldDouble(3);
						if (m_MagneticVariation > 180)
							m_MagneticVariation -= 360;
						else if (m_MagneticVariation < -180)
							m_MagneticVariation += 360;
					}
					break;
				default:
					m_Valid = false;
					break;
			}
		}	// gtMovement

		public gtMovement(gtMovement movement) {
			m_ground_speed = movement.m_ground_speed;
			m_Heading = movement.m_Heading;
			m_MagneticVariation = movement.m_MagneticVariation;
			m_Valid = movement.m_Valid;
		}	// gtMovement

		// -------------------------
		// General functions
		// -------------------------
		public unsafe double GetGroundSpeed(Int16 frm) {
			m_clear_err();

			// Out-of-range units set error 10003 and return 0 instead of throwing.
			if (frm > 3 || frm < 0) {
				m_err_num = 10003;
				m_err_desc = Module.ERRMSG_INVALID_ARGUMENT;
				return 0;
			}

			double speed = 0;
			switch (frm) {
				// 0 is the stored value as it is; 1, 2 and 3 scale it, e.g. 10 stored units give
				// 5.144, 18.52 and 11.51.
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
		/// Every getter clears the error first, so a success never leaves an earlier error behind.
		/// </summary>
		public double GetHeading() {
			m_clear_err();

			return m_Heading;
		}	// GetHeading

		public double GetMagneticVariation() {
			m_clear_err();

			return m_MagneticVariation;
		}	// GetMagneticVariation

		public bool GetValid() {
			m_clear_err();

			return m_Valid;
		}	// GetValid

		// Private stuff --------------------------------------------
		private double m_ground_speed;
		private double m_Heading;
		private double m_MagneticVariation;
		private bool m_Valid;
	}
}
