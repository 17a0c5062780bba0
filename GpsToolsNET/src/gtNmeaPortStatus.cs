/*
 * A read-only record of a serial port's baud rate, port number, protocol and rtcm flag, plus
 * ComStatus, the public wrapper that exposes it as properties. Each inner getter clears its error
 * first. The wrapper then checks that error and turns a nonzero number into an exception carrying
 * the description text.
 */
namespace GpsToolsNET 
{
    class gtComStatus : gtObject
    {
        private int m_baud_rate ;
        private short m_com_port ;
        private short m_protocol ;
        private bool m_rtcm ;
        
        /// <summary>
        /// protocol 1 is valid NMEA, 0 none.
        /// </summary>
        public gtComStatus( int baud_rate , short com_port , short protocol , bool rtcm )
        {
            m_baud_rate = baud_rate ;
            m_com_port  = com_port ;
            m_protocol  = protocol ;
            m_rtcm      = rtcm ;
        }

        public int GetBaudRate()
        {
            m_clear_err();
            return m_baud_rate ;
        }
        
        public short GetComPort()
        {
            m_clear_err();
            return m_com_port ;
        }

        public bool GetValidNmea()
        {
            m_clear_err();
            // Any protocol value other than 1, including 0, counts as not NMEA.
            return m_protocol == 1 ;
        }

        public short GetProtocol()
        {
            m_clear_err();
            return m_protocol ;
        }

        public bool GetValidRtcm()
        {
            m_clear_err();
            return m_rtcm ;
        }
    }

    public partial class ComStatus
    {

        gtComStatus m_pComStatus;

        /// <summary>
        /// Every property reads the value first, then throws if that read left an error.
        /// </summary>
        public bool ValidNmea
        {
            get
            {
                bool ret = m_pComStatus.GetValidNmea() ;
                m_check_err();
                return ret ;
            }
        }

        public short ComPort
        {
            get
            {
                short ret = m_pComStatus.GetComPort();
                m_check_err();
                return ret;
            }
        }


        public int BaudRate
        {
            get
            {
                int ret = m_pComStatus.GetBaudRate();
                m_check_err();
                return ret;
            }
        }

        /// <summary>
        /// Stores the given status without taking an extra reference on it.
        /// </summary>
        internal ComStatus(gtComStatus ComStat) 
        {
            m_pComStatus  = ComStat ;
        }

        private unsafe void m_check_err()
        {
            // new string(sbyte*) reads the description up to its NUL, which the Module error texts
            // end with.
            if ( m_pComStatus.GetErrNum() != 0 )
                throw new System.Exception( new string( m_pComStatus.GetErrDesc() ) );
        }

    }


}
