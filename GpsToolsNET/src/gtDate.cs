namespace GpsToolsNET
{
    internal class gtDate : gtObject
    {

        public short Year ;
        public short Month ;
        public short Day ;
        public short Hour ;
        public short Minute ;
        public short Second ;
        public short MilliSecond ;
        
        /// <summary>
        /// From the NMEA time field (hhmmss.sss) and date field (ddmmyy); either may be null or empty.
        /// </summary>
        public gtDate( gtString timeStr , gtString dateStr )
        {
            m_set_time( timeStr );
            // An empty date field counts as no date, as year 2000 with day 0 is no date at all.
            if ( dateStr != null && dateStr.Len() == 0 )
                dateStr = null ;
            m_set_date( dateStr );
        }

        /// <summary>
        /// NMEA time hhmmss.sss. For example, 123519.25 gives 12:35:19 and 250 ms. A null string
        /// gives midnight.
        /// </summary>
        private void m_set_time(gtString secondsStr )
        {
            double sec ;
            
            if ( secondsStr == null )
            {
                MilliSecond = 0 ; 
                Second = 0 ;
                Minute = 0 ;
                Hour = 0 ;
            }
            else
            {
                sec = secondsStr.ToDouble();
                
                Hour   = ( short ) ( sec * 0.0001)  ;               // divide by 10000
                Minute = ( short ) ( ( short ) ( sec * 0.01 ) % 100 );   // x =  ((sec / 100) % 100)
                Second = ( short ) ( sec - Hour * 10000 - Minute * 100);
                MilliSecond = ( short ) ( ( sec - Hour * 10000 - Minute * 100 - Second ) * 1000 + 0.000005 );
            }
        }  
        
        /// <summary>
        /// NMEA date ddmmyy. For example, 230394 gives day 23, month 3, year 1994. Years 00 to 79
        /// map to 2000 to 2079 and 80 to 99 map to 1980 to 1999.
        /// </summary>
        private void m_set_date( gtString dateStr)
        {
            int date ;

            if ( dateStr == null )
            {
                Day = 0 ; 
                Month = 0 ;
                Year = 0 ;
            }
            else
            {
                date = dateStr.ToInt();

                Day   = ( short ) ( date / 10000 );               // divide by 10000
                Month = ( short ) ( ( short ) ( date / 100 ) % 100 );   // x =  ((date / 100) % 100)
                Year  = ( short ) ( date % 100 );
                if ( Year < 80 )  // two digit year, below 80 is 20xx
                    Year += 2000 ;
                else
                    Year += 1900 ;
            }
        }

	}
} 
