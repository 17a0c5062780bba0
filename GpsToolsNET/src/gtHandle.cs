/*
 * Hands out increasing handle numbers, starting at 1, from the counter in Module.
 */
namespace GpsToolsNET
{
	class gtHandle
	{

        public static int CreateNewHandle()
        {
            Module.last_handle++;
            return Module.last_handle;
        }
    }
} 
