using System;
using System.Runtime.InteropServices;

namespace GpsToolsNET {
	internal class gtMovement : gtObject {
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

		[return: MarshalAs(UnmanagedType.U1)]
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
