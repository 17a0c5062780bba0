using System;
using System.Globalization ;

namespace GpsToolsNET 
{
    partial class gtString : gtObject
    {
        // this is the *standard* way to handle strings accross platform in C#
        private string m_pString ;

        public gtString( string s )
        {
            m_pString = s ;
        }

        /// <summary>
        /// Degrees, minutes, seconds and hemisphere as text, e.g. 48°07'02.280"N; seconds keep
        /// three decimals whatever the device locale.
        /// </summary>
        public gtString( short deg , short min , double sec , sbyte hemi )
        {
            NumberFormatInfo dec = new CultureInfo(1033).NumberFormat ;
            m_pString = deg.ToString( dec ) + "\u00b0" + min.ToString( "00" , dec ) + "'" + sec.ToString( "00.000" , dec ) + "\"" + ( char ) hemi ;
        }

        /// <summary>
        /// Parses with culture 1033, so a period is always the decimal mark, whatever the device
        /// locale. An empty string gives 0, but other bad text throws FormatException.
        /// </summary>
        public double ToDouble()
        {
            double ret = 0 ;
            if ( m_pString.Length > 0 )  
            {
                NumberFormatInfo dec = new CultureInfo(1033).NumberFormat ; 
                ret = double.Parse( m_pString , NumberStyles.Float|NumberStyles.AllowDecimalPoint, dec );
            } 
            return ret ;
        }

        /// <summary>
        /// An empty string gives 0. Text outside the short range throws OverflowException.
        /// </summary>
        public short ToShort()
        {
            short ret = 0 ; 
            if ( m_pString.Length > 0 )
                ret = Convert.ToInt16( m_pString ) ;
            return ret ;
        }

        public int ToInt()
        {
            int ret = 0 ; 
            if ( m_pString.Length > 0 )
                ret = Convert.ToInt32( m_pString ) ;
            return ret ;
        }

        public short Len()
        {
            return ( short ) m_pString.Length ;
        }


        /// <summary>
        /// Substring throws if inx plus len runs past the end. Callers must keep both within Len.
        /// </summary>
        public gtString Mid( short inx , short len)
        {
            return new gtString( m_pString.Substring( inx , len ) );
        }

        /// <summary>
        /// Out-of-range indexes return 0 instead of throwing. Characters above 127 are cut down to
        /// sbyte.
        /// </summary>
        public sbyte GetChar( int inx )
        {
            sbyte ret = 0 ;
            if ( inx < this.Len() && inx >= 0 )
                ret = ( sbyte ) ( m_pString[ inx ] ) ;
            return ret ;
        }

        // code to conver this structure to classic CPP array, len includes null byte
        public unsafe void CopyToArray( sbyte *dest, int len )
        {
            int i;
            int sz = m_pString.Length ; 

            if ( sz >= len )
                sz = len - 1 ;
            dest[ sz ] = 0 ; // null terminate
            
            for ( i = 0 ; i < sz ; i++ )
                dest[ i ] = this.GetChar( i );
        }

        /// <summary>
        /// The comparison ignores case, so "gga" matches "GGA".
        /// </summary>
        public bool Compare( gtString s ) 
        {
            return string.Compare( m_pString , s.m_pString, true ) == 0 ;
        }

        public unsafe bool Compare( sbyte *s ) 
        {
            return string.Compare( m_pString , new String( s ) , true ) == 0 ;
        }

        // NOTE : this may not be cross platform compatible
        public string NETGetString()
        {
            return m_pString ;
        }
    }
}
