namespace GpsToolsNET
{
    /// <summary>
    /// A fix has a time, a fix type and a position.
    /// </summary>
    internal class gtGpsFix : gtObject
    {
        // member data
        private double     m_UTC ;
        private int        m_FixType ;

        private gtPosition m_pPosition ;
        private gtDate     m_pDate ;

        /// <summary>
        /// Returns the shared date object itself. Callers that change it change this fix.
        /// </summary>
        public gtDate GetUTC()
        {
            m_clear_err();
            return m_pDate; 
        }

        public int GetFixType()
        {
            m_clear_err();
            return m_FixType ;
        }

        /// <summary>
        /// Returns a new copy made through the gtPosition copy constructor, so conversions done on
        /// it do not change this fix.
        /// </summary>
        public gtPosition GetPosition()
        {
            m_clear_err();
            return new gtPosition( m_pPosition );
        }

	}
} 
