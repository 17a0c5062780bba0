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
	}
}
