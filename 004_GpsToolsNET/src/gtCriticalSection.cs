namespace GpsToolsNET 
{
	/// <summary>
	/// Lock and Unlock are empty, so taking this section gives no mutual exclusion even after
	/// MakeThreadSafe has been called.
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

		}

		public void Unlock()
		{

		}
		
	}
} 
