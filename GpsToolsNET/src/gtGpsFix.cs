/*
 * Builds one GPS fix from a parsed NMEA sentence. It dispatches on the sentence type to the RMC,
 * GLL or GGA parser, keeps that parser's position and date, reads the UTC time field straight from
 * the sentence, then releases the parser. Destroy releases the position and the date. A copy
 * shares the date object under an extra reference but gets its own new position.
 */
namespace GpsToolsNET
{
    internal class gtGpsFix : gtObject
    {
        // member data
        private double     m_UTC ;
        private int        m_FixType ;

        private gtPosition m_pPosition ;
        private gtDate     m_pDate ;

        /// <summary>
        /// From an RMC, GLL or GGA sentence, the position in datum datum_inx. Fix type 0 is no
        /// fix, 1 a position from a valid RMC or GLL, 2 a position with altitude from a GGA with a
        /// fix; any other sentence gives fix type 0.
        /// </summary>
        public gtGpsFix( gtNmeaSentence sentence , short datum_inx )
        {
            gtNmeaRMC rmc ;
            gtNmeaGLL gll ;
            gtNmeaGGA gga ;

            m_FixType = 0 ;
            // GetCmd gives 1 for RMC, 2 for GLL and 3 for GGA. GSV, GSA and VTG (4 to 6) fall to
            // the default case with no fix.
            switch ( sentence.GetCmd() )
            {
                case 1:
                    rmc = new gtNmeaRMC( sentence , datum_inx );
                    if ( rmc.GetValid() )
                        m_FixType = 1 ;
                    m_pPosition = rmc.GetPosition();
                    m_pDate     = rmc.GetUTC();
                    // RMC and GGA carry the time in field 1 and GLL in field 5, as hhmmss.sss, so
                    // 123519.00 is 12:35:19.
                    m_UTC       = sentence.GetFieldDouble( 1 );
                    // The extra reference matches the Release in Destroy, making the fix an owner
                    // of the date before the parser's own reference is given up.
                    m_pDate.AddRef();
                    // Release returns the count left, and Destroy runs only when it reaches 0.
                    if ( rmc.Release() == 0 )
                        rmc.Destroy();
                    break;
                case 2:
                    gll = new gtNmeaGLL( sentence , datum_inx );
                    if ( gll.GetValid() )
                        m_FixType = 1 ;
                    m_pPosition = gll.GetPosition();
                    m_pDate     = gll.GetUTC();
                    m_UTC       = sentence.GetFieldDouble( 5 );
                    m_pDate.AddRef();
                    if ( gll.Release() == 0 )
                        gll.Destroy();
                    break;
                case 3:
                    gga = new gtNmeaGGA( sentence , datum_inx );
                    if ( gga.GetValid() )
                        m_FixType = 2 ;
                    m_pPosition = gga.GetPosition();
                    m_pDate     = gga.GetUTC();
                    m_UTC       = sentence.GetFieldDouble( 1 );
                    m_pDate.AddRef();
                    if ( gga.Release() == 0 )
                        gga.Destroy();
                    break;
                default:
                    // With no recognised sentence, the position is a fresh 0,0 with the licence
                    // flag false, and the date is all zeros.
                    m_pPosition = new gtPosition( false );
                    m_pDate     = new gtDate( null , null );
                    break;
            }
        }

        public gtGpsFix( gtGpsFix fix )
        {
            m_UTC       = fix.m_UTC ;
            m_FixType   = fix.m_FixType ;
            // A new position rather than a shared one, so changing the copy's datum or grid leaves
            // the source alone. The date is not changed here, so it is shared by reference.
            m_pPosition = new gtPosition( fix.m_pPosition );
            m_pDate     = fix.m_pDate ;
            m_pDate.AddRef();
        }

        public override void Destroy()
        {
            // The null checks, and the nulling after them, let a second Destroy call release
            // nothing.
            if ( m_pPosition != null && m_pPosition.Release() == 0 )
                m_pPosition.Destroy();
            m_pPosition = null ;
            if ( m_pDate != null && m_pDate.Release() == 0 )
                m_pDate.Destroy();
            m_pDate = null ;
        }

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

        public gtPosition GetPosition()
        {
            m_clear_err();
            // Each call returns a new copy, which the caller then owns.
            return new gtPosition( m_pPosition );
        }

	}
} 
