/*
 * Passes the speed, heading and magnetic variation of the wrapped gtMovement to callers, calling
 * m_check_err after every read.
 */
namespace GpsToolsNET {
	public partial class Movement {
		private gtMovement m_pMovement;

		// Internal stuff  -------------------------------------------------------
		internal Movement(gtMovement p) {
			m_pMovement = p;
		}	// Movement

		// Public members  -------------------------------------------------------
		public double Speed(short frm) {
			// frm scales the knot value: for 10 knots, 0 gives 10, 1 about 5.14 (m/s), 2 about
			// 18.52 (km/h) and 3 about 11.51 (mph).
			double Value = m_pMovement.GetGroundSpeed(frm);

			m_check_err();

			return Value;
		}	// Speed

		public double Heading {
			get {
				double Value = m_pMovement.GetHeading();

				m_check_err();

				return Value;
			}
		}	// Heading

		public double MagneticVariation {
			get {
				double Value = m_pMovement.GetMagneticVariation();

				m_check_err();

				return Value;
			}
		}	// MagneticVariation
	}
}
