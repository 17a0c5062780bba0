namespace GpsToolsNET {
	public class License {
		/// <summary>
		/// Creating a License builds the inner license object at once.
		/// </summary>
		private gtLicense m_pLicense;

		// Public members  -------------------------------------------------------
		public License() {
			m_pLicense = new gtLicense();
		}	// License

		/// <summary>
		/// Hands the key on without throwing; a refused key surfaces as the licence error where
		/// the engine or a position checks the licence.
		/// </summary>
		public string LicenseKey {
			set {
				m_pLicense.LicenseKey(value);
			}
		}	// LicenseKey
	}
}
