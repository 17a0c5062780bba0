namespace GpsToolsNET {
	using System;

	// Each public wrapper turns the error that its internal object's last call left into an
	// Exception with the error's text.

	public partial class GpsFix {
		/// <summary>
		/// Called after a wrapped call. A nonzero error number means that call failed. Its
		/// description, read through a pointer and so unsafe, becomes the message of a plain
		/// Exception, so callers cannot tell failures apart by type.
		/// </summary>
		private unsafe void m_check_error() {
			if (m_pGpsFix.GetErrNum() != 0)
				throw new Exception(new string(m_pGpsFix.GetErrDesc()));
		}	// m_check_error
	}

	public partial class Movement {
		/// <summary>
		/// Same rule as GpsFix: zero means success, anything else throws with the native
		/// description.
		/// </summary>
		private unsafe void m_check_err() {
			if (m_pMovement.GetErrNum() != 0)
				throw new Exception(new string(m_pMovement.GetErrDesc()));
		}	// m_check_err
	}

	public partial class Position {
		private unsafe void m_check_error() {
			if (m_gtPosition.GetErrNum() != 0)
				throw new Exception(new string(m_gtPosition.GetErrDesc()));
		}	// m_check_error
	}

	public partial class Satellite {
		private unsafe void m_check_err() {
			if (m_pSatellite.GetErrNum() != 0)
				throw new Exception(new string(m_pSatellite.GetErrDesc()));
		}	// m_check_err
	}

	public partial class Satellites {
		private unsafe void m_check_err() {
			if (m_pSatellites.GetErrNum() != 0)
				throw new Exception(new string(m_pSatellites.GetErrDesc()));
		}	// m_check_err
	}

	public partial class NmeaSentence {
		private unsafe void m_check_error() {
			if (m_pNmeaSentence.GetErrNum() != 0)
				throw new Exception(new string(m_pNmeaSentence.GetErrDesc()));
		}	// m_check_error
	}

	public partial class NmeaRMC {
		private unsafe void m_check_err() {
			if (m_pNmeaRMC.GetErrNum() != 0)
				throw new Exception(new string(m_pNmeaRMC.GetErrDesc()));
		}	// m_check_err
	}

	public partial class Quality {
		private unsafe void m_check_err() {
			if (m_pQuality.GetErrNum() != 0)
				throw new Exception(new string(m_pQuality.GetErrDesc()));
		}	// m_check_err
	}
}
