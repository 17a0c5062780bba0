namespace GpsToolsNET {
    /// <summary>
    /// One NMEA sentence. Fields are split lazily on the first GetField and cached.
    /// </summary>
    internal class gtNmeaSentence : gtObject
    {
        private gtString      m_data;
        private short         m_count;
        private gtString[]    m_fields ;
        private bool          m_fields_alloced ;
        private gtString      m_cmd_str;

        /// <summary>
        /// The sentence keeps its own reference to the text, from '$' up to the checksum.
        /// </summary>
        public gtNmeaSentence( gtString data )
        {
            m_init();
            m_data = data ;
            m_data.AddRef();
        }

        public override void Destroy()
        {
            m_cleanup();
        }

        /// <summary>
        /// 1 RMC, 2 GLL, 3 GGA, 4 GSV, 5 GSA, 6 VTG, 0 for any other sentence or one too short to
        /// name its type.
        /// </summary>
        public short GetCmd()
        {
            m_clear_err();
            if ( m_data.Len() < 6 )
                return 0 ;

            switch ( GetCmdStr().NETGetString().ToUpperInvariant() )
            {
                case "RMC": return 1 ;
                case "GLL": return 2 ;
                case "GGA": return 3 ;
                case "GSV": return 4 ;
                case "GSA": return 5 ;
                case "VTG": return 6 ;
            }
            return 0 ;
        }

        /// <summary>
        /// Field inx as a number; an absent or empty field gives 0.
        /// </summary>
        public double GetFieldDouble( short inx )
        {
            gtString field = GetField( inx );
            if ( field == null )
                return 0 ;
            return field.ToDouble();
        }

        /// <summary>
        /// First character of field inx, 0 for an absent or empty field.
        /// </summary>
        public sbyte GetFieldChar( short inx )
        {
            gtString field = GetField( inx );
            if ( field == null )
                return 0 ;
            return field.GetChar( 0 );
        }

        public gtString GetSentence()
        {

            m_clear_err();
            m_data.AddRef();
            return m_data ;

        }


        /// <summary>
        /// Field indexes start at 1. Field n is the text after the nth comma, up to the next comma
        /// or '*'. For "$GPGGA,123,,N*5", field 1 is "123" and field 2 is empty.
        /// </summary>
        public gtString GetField( short inx )
        {
            
            short cnt;
            short ptr ;
            
            m_clear_err();
            // Called so that m_count is valid before the bounds check and the array size depend on
            // it.
            GetCount();
            
            // start field indicies at 1
            if ( inx <= m_count  && inx >= 1 )
            {   
                if ( !m_fields_alloced )
                {
                    // first get time is to allocate and parse, else basically a lookup
                    m_fields = new gtString[ m_count ];
                    m_fields_alloced = true; 
                    int n;
                    short srcLen = m_data.Len();
                    
                    // loop through number of field
                    ptr = 0 ;
                    cnt = 0 ;
                    // The parse runs only once. Later calls return cached entries even if m_data
                    // changes, until m_cleanup resets them.
                    while ( cnt < m_count )
                    {
                        // seek to field
                        if ( m_data.GetChar( ptr ) == ','  ) //next sentence
                        {
                            // skip comma
                            ptr++ ;
                            // default zero length
                            sbyte pLen = 0 ;
                            
                            // get length of field
                            int start = ptr;
                            // A comma at the very end leaves this field null, as does a field with
                            // no '*' or ',' after it.
                            if ( start < srcLen) 
                            {
                                bool found = false ;
                                n = start;
                                do
                                {
                                    // get char
                                    sbyte v;
                                    v = m_data.GetChar( n );
                                    if ( v == '*' || v == ',' )
                                    {
                                        found = true ;
                                        break;
                                    }
                                    pLen ++ ;
                                    // The field length is held in sbyte, so a field longer than
                                    // 127 characters overflows it.
                                    n = ptr + pLen;
                                }
                                while ( n < srcLen );

                                if ( found )
                                {
                                    m_fields[ cnt ] = m_data.Mid( ptr , pLen );
                                    ptr = (short) ( pLen + ptr) ;
                                }
                            }

                            cnt++ ;

                        }
                        else
                        {
                            // advance pointer, could be faster if this was unmanaged, since this is a little slow for C#
                            ptr++ ;
                        }
                    }

                }
                // This can return null for a field that had no terminator, so callers must check.
                // A field handed out carries its own reference, as GetSentence's string does.
                if ( m_fields[ inx-1 ] != null )
                    m_fields[ inx-1 ].AddRef();
                return m_fields[ inx-1 ];
            }
            return null ;
        }


        /// <summary>
        /// The count is the number of commas, which is also the number of fields after the sentence
        /// name. Because 0 doubles as "not yet counted", a sentence with no commas is rescanned on
        /// every call.
        /// </summary>
        public short GetCount()
        {
            
            short ptr;
            uint remaining;
            
            // return current count if not zero
            m_clear_err();
            if ( m_count == 0  )
            {
                short srcLen = this.m_data.Len();
                if ( 0 < srcLen )
                {
                    ptr = 0;
                    remaining = (uint)srcLen ;
                    do
                    {
                        if ( m_data.GetChar( ptr ) == ','  )
                            m_count++;
                        
                        ptr++ ;
                        remaining -- ;
                    }
                    while ( remaining > 0 );
                }
            }
           
            return m_count ;

        }

        
        /// <summary>
        /// Takes characters 3 to 5, the sentence type after "$GP", so "$GPGGA" gives "GGA". The
        /// sentence must be at least 6 characters long.
        /// </summary>
        public gtString GetCmdStr()
        {
            //this really slow
            m_clear_err();
            if ( m_cmd_str == null )
            {
                m_cmd_str  = m_data.Mid( 3 , 3 ) ;
            }
            m_cmd_str.AddRef();
            return m_cmd_str;
        }
        
        private void m_init()
        {
            
            m_data           = null;
            m_fields_alloced = false;
            m_fields         = null;
            m_cmd_str        = null;
            m_count          = 0 ;
        }

        /// <summary>
        /// Each owned string is released, and it is destroyed only when its count reaches zero, so
        /// strings handed out to callers stay alive.
        /// </summary>
        private void m_cleanup()
        {

            if ( m_data != null )
            {
                if ( m_data.Release() == 0 ) 
                    m_data.Destroy() ;
                m_data = null ; 
            }

            if ( m_fields_alloced )
            {
                short i;
                for( i = 0 ; i < m_count ; i++  )
                {
                    if ( m_fields[ i ] != null  )
                    {
                        if ( m_fields[ i ].Release() == 0 ) 
                            m_fields[ i ].Destroy() ;
                        m_fields[ i ] = null ; 
                    }
                }
                m_fields_alloced = false ;
            }

            if ( m_cmd_str != null )
            {
                if ( m_cmd_str.Release() == 0 ) 
                    m_cmd_str.Destroy() ;
                m_cmd_str = null ; 
            }

            m_fields = null ;
            m_count = 0 ;
        }

    }
}
