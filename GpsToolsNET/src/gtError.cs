/*
 * Holds an object's last error as a number and an sbyte* text. Derived classes clear it at the
 * start of a call and set it on failure, and m_copy_err passes an inner object's error on to its
 * owner.
 */
namespace GpsToolsNET 
{
    unsafe class gtError
    {

        protected short m_err_num = 0 ;
        protected sbyte* m_err_desc ;

        public gtError()
        {
            m_err_desc = null;
        }

        public short GetErrNum()
        {
            return m_err_num ;
        }

        public sbyte *GetErrDesc()
        {
            return m_err_desc ;
        }

        protected void m_clear_err()
        {
            m_err_num  = 0 ;
            m_err_desc = null ;
        }

        protected void m_set_err( short num , sbyte *desc)
        {
            m_err_num  = num ;
            m_err_desc = desc;
        }

        /// <summary>
        /// Returns the copied number, so a caller can test for 0 in the same expression.
        /// </summary>
        protected short m_copy_err( gtError err )
        {
            m_err_num  = err.m_err_num ;
            m_err_desc = err.m_err_desc ;
            return m_err_num ;
        }

    }
}
