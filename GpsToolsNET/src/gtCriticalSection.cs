namespace GpsToolsNET 
{
	/// <summary>
	/// Lock and Unlock enter and leave a monitor on m_pObject, so one thread at a time holds the
	/// section; the thread that holds it may take it again.
	/// </summary>
	class gtCriticalSection
	{
        // Cross platform requires use abstract object
        private object m_pObject ;

        public gtCriticalSection()
        {
            m_pObject = new object() ;
        }
		
		public void Lock()
		{
			System.Threading.Monitor.Enter( m_pObject ) ;
		}

		public void Unlock()
		{
			System.Threading.Monitor.Exit( m_pObject ) ;
		}
		
	}
} 
