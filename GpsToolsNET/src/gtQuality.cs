namespace GpsToolsNET
{
	internal partial class gtQuality
	{
		/// <summary>
		/// From a GSA sentence: PDOP, HDOP and VDOP are its fields 15, 16 and 17.
		/// </summary>
		public gtQuality(gtNmeaSentence sentence)
		{
			m_PDOP = sentence.GetFieldDouble(15);
			m_HDOP = sentence.GetFieldDouble(16);
			m_VDOP = sentence.GetFieldDouble(17);
		}
		public gtQuality(gtQuality quality)
		{
			m_PDOP = quality.m_PDOP;
			m_HDOP = quality.m_HDOP;
			m_VDOP = quality.m_VDOP;
		}
	}
}
