namespace GpsToolsNET
{
    /// <summary>
    /// Reference-counted base. Close runs when the count returns to zero.
    /// </summary>
    class gtObject : gtError
    {
        
        private int m_refcnt ;
        private int m_handle ;
        private gtCriticalSection m_cs ;

        // a new object holds the one reference of its creator
        public gtObject()
        {
            m_refcnt = 1 ;
        }

        // override to free what the object owns; called once Release has returned 0
        public virtual void Destroy()
        {

        }
        
        public void AddRef()
        {
            Lock();
            m_refcnt++ ;
            Unlock();
        }
        
        // if count is zero then close object and return 0 , else return current count
        public int Release()
        {
            Lock();
            m_refcnt-- ;
            // The count is taken under the lock, so another thread's release cannot change it.
            int refcnt = m_refcnt ;
            // Unlock comes before Close so that Close runs without this object's lock held.
            if( refcnt == 0 )
            {
                Unlock();
                Close();
            }
            else
                Unlock();
            return refcnt ;
        }
        
        /// <summary>
        /// Until this is called, m_cs is null and Lock and Unlock do nothing.
        /// </summary>
        public void MakeThreadSafe()
        {
            m_cs = new gtCriticalSection() ;
        }

        public void Lock()
        {
            if( m_cs != null )
                m_cs.Lock() ;
        }
        
        public void Unlock()
        {
            if( m_cs != null )
                m_cs.Unlock();
        }

        // override to close on zero ref count
        public virtual void Close()
        {
            
        }

        public int GetHandle()
        {
            return m_handle ;
        }

        public void SetHandle( int v )
        {
            m_handle = v ;
        }

	}
} 
