using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	/// <summary>
	/// Stored RMC values; the speed conversion is the same as in gtMovement.
	/// </summary>
	internal class gtNmeaRMC : gtObject {
		// -------------------------
		// General functions
		// -------------------------
		public unsafe double GetGroundSpeed(Int16 frm) {
			m_clear_err();

			// Out-of-range frm sets error 10003 and returns 0.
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
					// Unit 1 multiplies by 0.51444, unit 2 by 1.852 and unit 3 by 1.1508, e.g. 10
					// gives 5.144, 18.52 and 11.51.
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

		public gtDate GetUTC() {
			m_clear_err();

			return m_pDate;
		}	// GetUTC

		[return: MarshalAs(UnmanagedType.U1)]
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
