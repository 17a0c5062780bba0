using System;

namespace GpsToolsNET
{
    /// <summary>
    /// Holds one coordinate in both geographic form (radians) and grid form, plus the datum, grid
    /// and zone settings that tie the two together.
    /// </summary>
    class gtDatumCalc : gtObject
    {																	
												
																				
        public double          longitude;														
        public double		  latitude;														
        public double		  altitude;														
        public double		   easting;													
        public double		  northing;													
        public short		   datumInx;													
        public short		   gridInx;													
        public short		   zoneNum;     // current zoneNum if applicable
        /// <summary>
        /// A nonzero value pins grid output to this zone. Zero lets the zone follow the position.
        /// </summary>
        public short		   fixed_utm_zone ;  // zone fixed by the caller, 0 if none

        /// <summary>
        /// Lambert conic t-function tan(pi/4 - lat/2) divided by ((1 - e sin lat)/(1 + e sin
        /// lat))^(e/2). Here lat is in radians and e is the eccentricity, not e squared.
        /// </summary>
        private double m_lambert_t(double lat, double e)				
        {																
            double a, sinphi; 
            sinphi = Math.Sin(lat);
            a      = Math.Sin(lat);
            a = Math.Pow((1 - sinphi * e)/(a * e + 1), e*0.5);  
            return(Math.Tan(Math.PI / 4 - lat*0.5) / a);  
        }																

        /// <summary>
        /// Meridian arc length from the equator to lat, using the standard series in e squared. The
        /// coefficients are 1 - e2/4 - 3e4/64 - 5e6/256 and so on. The result is in the units of a.
        /// </summary>
        private double m_transverse_M(double lat, double e2, double a)				
        {																
            double  e4 = e2*e2, e6 = e4*e2, A0, B0, C0, D0;
            D0 = Math.Sin(lat*4);
            C0 = Math.Sin(lat*6);
            A0 = e6 * 0.04394531250;
            return((1 - e2 * 0.25 - e4 * 0.046875 - e6 * 0.01953125) * lat 
            - Math.Sin(lat*2) * (e4 * 0.09375 + e2 * 0.375 + A0) 
            + (e4 * 0.05859375 + A0) * D0
            - e6 * 0.011393229166666666 * C0)*a;	
        }

        /// <summary>
        /// Lambert m-function cos(lat) / sqrt(1 - e2 sin^2 lat). Here e2 is the eccentricity
        /// squared.
        /// </summary>
        private double m_lambert_m(double lat, double e2)			
        {															
            double a, b;
            a = Math.Sin(lat);
            b = Math.Sqrt(1.0 - a * a * e2);
            return(Math.Cos(lat) / b);				
        }
        
    }
}
