/*
 * Serializable value type holding a named point's latitude and longitude as doubles, so assigning
 * it copies all three fields.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;

namespace ATMapPoint
{
    #region Globals
    /// <summary>
    /// Universal structure for holding co-oordinates
    /// </summary>
    [Serializable()]
    internal struct FavouriteNavPoints
    {
        /// <summary>
        /// Label for the point; null when the struct is default-constructed.
        /// </summary>
        internal string strName;
        internal double lattitude;
        internal double longtitude;
    }
    #endregion
}
