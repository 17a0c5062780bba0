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

        // datum index of WGS 84: what GPS receivers give, and the datum of a new object
        public const short DATUM_WGS84 = 1 ;
        // grid index of UTM, the grid of a new object
        public const short GRID_UTM    = 1 ;
        // US State Plane Coordinate Systems of 1927 (US survey feet) and of 1983 (metres)
        public const short GRID_SPCS27 = 30 ;
        public const short GRID_SPCS83 = 31 ;
        // New Zealand Map Grid (metres, no zones), for latitude and longitude on NZGD 49
        public const short GRID_NZMG   = 34 ;

        // US survey feet in one metre
        private const double FEET_PER_METRE = 3937.0 / 1200.0 ;

        /// <summary>
        /// Datums 1 to 27, row index - 1: ellipsoid semi-major axis (metres) and inverse
        /// flattening, then the published three-parameter shift dx, dy, dz (metres) from the datum
        /// to WGS 84.
        /// </summary>
        private static readonly double[,] m_datums =
        {
            { 6378137.0,   298.257223563,           0,      0,       0 }, //  1 WGS 84
            { 6378206.4,   294.9786982138982,      -8,    160,     176 }, //  2 NAD 27 (CONUS), Clarke 1866
            { 6378206.4,   294.9786982138982,      -5,    135,     172 }, //  3 NAD 27 (Alaska)
            { 6378206.4,   294.9786982138982,     -10,    158,     187 }, //  4 NAD 27 (Canada)
            { 6378137.0,   298.257222101,           0,      0,       0 }, //  5 NAD 83, GRS 80
            { 6378388.0,   297.0,                  84,    -22,     209 }, //  6 NZGD 49, International 1924
            { 6378137.0,   298.257222101,           0,      0,       0 }, //  7 NZGD 2000
            { 6378388.0,   297.0,                 -87,    -98,    -121 }, //  8 ED 50
            { 6378388.0,   297.0,                 -86,    -98,    -119 }, //  9 ED 79
            { 6378137.0,   298.257222101,           0,      0,       0 }, // 10 ETRS 89
            { 6377563.396, 299.3249646,           375,   -111,     431 }, // 11 OSGB 36, Airy 1830
            { 6377397.155, 299.1528128,          -148,    507,     685 }, // 12 Tokyo, Bessel 1841
            { 6378160.0,   298.25,               -133,    -48,     148 }, // 13 AGD 66, Australian National
            { 6378160.0,   298.25,               -134,    -48,     149 }, // 14 AGD 84
            { 6378137.0,   298.257222101,           0,      0,       0 }, // 15 GDA 94
            { 6378245.0,   298.3,                  28,   -130,     -95 }, // 16 Pulkovo 1942, Krassowsky 1940
            { 6378160.0,   298.25,                -57,      1,     -41 }, // 17 SAD 69, GRS 1967 Modified
            { 6378249.145, 293.4663077,          -143,    -90,    -294 }, // 18 Arc 1950, Clarke 1880 (Arc)
            { 6378249.145, 293.4663077,          -136,   -108,    -292 }, // 19 Cape
            { 6378137.0,   298.257223563,           0,      0,       0 }, // 20 Hartebeesthoek 94
            { 6378206.4,   294.9786982138982,      61,   -285,    -181 }, // 21 Old Hawaiian
            { 6378206.4,   294.9786982138982,      11,     72,    -101 }, // 22 Puerto Rico
            { 6377276.345, 300.8017,              209,    818,     290 }, // 23 Indian 1975, Everest 1830 (1937)
            { 6378388.0,   297.0,                -206,    172,      -6 }, // 24 Corrego Alegre
            { 6378388.0,   297.0,                -150,   -250,      -1 }, // 25 Ain el Abd 1970
            { 6377397.155, 299.1528128,          -377,    681,     -50 }, // 26 Batavia
            { 6378137.0,   298.257222101,     -199.87,  74.79,  246.62 }, // 27 GGRS 87
        };

        /// <summary>
        /// State Plane zones, one a row: zone code; projection, 0 transverse Mercator or 1 Lambert
        /// conformal conic; latitude of origin, central meridian and the two standard parallels in
        /// degrees.minutes (30.30 is 30 degrees 30 minutes); scale factor; false easting and
        /// northing in the system's unit. Published parameters; the Michigan 1927 Lambert zones
        /// scale Clarke 1866 up to their own axis of 6378450.047 m. Zones of other projections
        /// (Alaska 1 and Guam) are not listed.
        /// </summary>
        private static readonly double[,] m_spcs27 =
        {
            {  101, 0,  30.30,  -85.50,      0,      0, 0.99996, 500000, 0 }, // Alabama East
            {  102, 0,  30.00,  -87.30,      0,      0, 0.9999333333333333, 500000, 0 }, // Alabama West
            {  201, 0,  31.00, -110.10,      0,      0, 0.9999, 500000, 0 }, // Arizona East
            {  202, 0,  31.00, -111.55,      0,      0, 0.9999, 500000, 0 }, // Arizona Central
            {  203, 0,  31.00, -113.45,      0,      0, 0.9999333333333333, 500000, 0 }, // Arizona West
            {  301, 1,  34.20,  -92.00,  36.14,  34.56, 1, 2000000, 0 }, // Arkansas North
            {  302, 1,  32.40,  -92.00,  34.46,  33.18, 1, 2000000, 0 }, // Arkansas South
            {  401, 1,  39.20, -122.00,  41.40,  40.00, 1, 2000000, 0 }, // California I
            {  402, 1,  37.40, -122.00,  39.50,  38.20, 1, 2000000, 0 }, // California II
            {  403, 1,  36.30, -120.30,  38.26,  37.04, 1, 2000000, 0 }, // California III
            {  404, 1,  35.20, -119.00,  37.15,  36.00, 1, 2000000, 0 }, // California IV
            {  405, 1,  33.30, -118.00,  35.28,  34.02, 1, 2000000, 0 }, // California V
            {  406, 1,  32.10, -116.15,  33.53,  32.47, 1, 2000000, 0 }, // California VI
            {  407, 1,  34.08, -118.20,  34.25,  33.52, 1, 4186692.58, 4160926.74 }, // California VII
            {  501, 1,  39.20, -105.30,  40.47,  39.43, 1, 2000000, 0 }, // Colorado North
            {  502, 1,  37.50, -105.30,  39.45,  38.27, 1, 2000000, 0 }, // Colorado Central
            {  503, 1,  36.40, -105.30,  38.26,  37.14, 1, 2000000, 0 }, // Colorado South
            {  600, 1,  40.50,  -72.45,  41.52,  41.12, 1, 600000, 0 }, // Connecticut
            {  700, 0,  38.00,  -75.25,      0,      0, 0.999995, 500000, 0 }, // Delaware
            {  901, 0,  24.20,  -81.00,      0,      0, 0.9999411764705882, 500000, 0 }, // Florida East
            {  902, 0,  24.20,  -82.00,      0,      0, 0.9999411764705882, 500000, 0 }, // Florida West
            {  903, 1,  29.00,  -84.30,  30.45,  29.35, 1, 2000000, 0 }, // Florida North
            { 1001, 0,  30.00,  -82.10,      0,      0, 0.9999, 500000, 0 }, // Georgia East
            { 1002, 0,  30.00,  -84.10,      0,      0, 0.9999, 500000, 0 }, // Georgia West
            { 1101, 0,  41.40, -112.10,      0,      0, 0.9999473684210526, 500000, 0 }, // Idaho East
            { 1102, 0,  41.40, -114.00,      0,      0, 0.9999473684210526, 500000, 0 }, // Idaho Central
            { 1103, 0,  41.40, -115.45,      0,      0, 0.9999333333333333, 500000, 0 }, // Idaho West
            { 1201, 0,  36.40,  -88.20,      0,      0, 0.999975, 500000, 0 }, // Illinois East
            { 1202, 0,  36.40,  -90.10,      0,      0, 0.9999411764705882, 500000, 0 }, // Illinois West
            { 1301, 0,  37.30,  -85.40,      0,      0, 0.9999666666666667, 500000, 0 }, // Indiana East
            { 1302, 0,  37.30,  -87.05,      0,      0, 0.9999666666666667, 500000, 0 }, // Indiana West
            { 1401, 1,  41.30,  -93.30,  43.16,  42.04, 1, 2000000, 0 }, // Iowa North
            { 1402, 1,  40.00,  -93.30,  41.47,  40.37, 1, 2000000, 0 }, // Iowa South
            { 1501, 1,  38.20,  -98.00,  39.47,  38.43, 1, 2000000, 0 }, // Kansas North
            { 1502, 1,  36.40,  -98.30,  38.34,  37.16, 1, 2000000, 0 }, // Kansas South
            { 1601, 1,  37.30,  -84.15,  38.58,  37.58, 1, 2000000, 0 }, // Kentucky North
            { 1602, 1,  36.20,  -85.45,  37.56,  36.44, 1, 2000000, 0 }, // Kentucky South
            { 1701, 1,  30.40,  -92.30,  32.40,  31.10, 1, 2000000, 0 }, // Louisiana North
            { 1702, 1,  28.40,  -91.20,  30.42,  29.18, 1, 2000000, 0 }, // Louisiana South
            { 1703, 1,  25.40,  -91.20,  27.50,  26.10, 1, 2000000, 0 }, // Louisiana Offshore
            { 1801, 0,  43.50,  -68.30,      0,      0, 0.9999, 500000, 0 }, // Maine East
            { 1802, 0,  42.50,  -70.10,      0,      0, 0.9999666666666667, 500000, 0 }, // Maine West
            { 1900, 1,  37.50,  -77.00,  39.27,  38.18, 1, 800000, 0 }, // Maryland
            { 2001, 1,  41.00,  -71.30,  42.41,  41.43, 1, 600000, 0 }, // Massachusetts Mainland
            { 2002, 1,  41.00,  -70.30,  41.29,  41.17, 1, 200000, 0 }, // Massachusetts Island
            { 2101, 0,  41.30,  -83.40,      0,      0, 0.9999428571428571, 500000, 0 }, // Michigan East
            { 2102, 0,  41.30,  -85.45,      0,      0, 0.9999090909090909, 500000, 0 }, // Michigan Central TM
            { 2103, 0,  41.30,  -88.45,      0,      0, 0.9999090909090909, 500000, 0 }, // Michigan West
            { 2111, 1,  44.47,  -87.00,  47.05,  45.29, 1.0000381999240413, 2000000, 0 }, // Michigan North
            { 2112, 1,  43.19,  -84.20,  45.42,  44.11, 1.0000381999240413, 2000000, 0 }, // Michigan Central Lambert
            { 2113, 1,  41.30,  -84.20,  43.40,  42.06, 1.0000381999240413, 2000000, 0 }, // Michigan South
            { 2201, 1,  46.30,  -93.06,  48.38,  47.02, 1, 2000000, 0 }, // Minnesota North
            { 2202, 1,  45.00,  -94.15,  47.03,  45.37, 1, 2000000, 0 }, // Minnesota Central
            { 2203, 1,  43.00,  -94.00,  45.13,  43.47, 1, 2000000, 0 }, // Minnesota South
            { 2301, 0,  29.40,  -88.50,      0,      0, 0.99996, 500000, 0 }, // Mississippi East
            { 2302, 0,  30.30,  -90.20,      0,      0, 0.9999411764705882, 500000, 0 }, // Mississippi West
            { 2401, 0,  35.50,  -90.30,      0,      0, 0.9999333333333333, 500000, 0 }, // Missouri East
            { 2402, 0,  35.50,  -92.30,      0,      0, 0.9999333333333333, 500000, 0 }, // Missouri Central
            { 2403, 0,  36.10,  -94.30,      0,      0, 0.9999411764705882, 500000, 0 }, // Missouri West
            { 2501, 1,  47.00, -109.30,  48.43,  47.51, 1, 2000000, 0 }, // Montana North
            { 2502, 1,  45.50, -109.30,  47.53,  46.27, 1, 2000000, 0 }, // Montana Central
            { 2503, 1,  44.00, -109.30,  46.24,  44.52, 1, 2000000, 0 }, // Montana South
            { 2601, 1,  41.20, -100.00,  42.49,  41.51, 1, 2000000, 0 }, // Nebraska North
            { 2602, 1,  39.40,  -99.30,  41.43,  40.17, 1, 2000000, 0 }, // Nebraska South
            { 2701, 0,  34.45, -115.35,      0,      0, 0.9999, 500000, 0 }, // Nevada East
            { 2702, 0,  34.45, -116.40,      0,      0, 0.9999, 500000, 0 }, // Nevada Central
            { 2703, 0,  34.45, -118.35,      0,      0, 0.9999, 500000, 0 }, // Nevada West
            { 2800, 0,  42.30,  -71.40,      0,      0, 0.9999666666666667, 500000, 0 }, // New Hampshire
            { 2900, 0,  38.50,  -74.40,      0,      0, 0.999975, 2000000, 0 }, // New Jersey
            { 3001, 0,  31.00, -104.20,      0,      0, 0.9999090909090909, 500000, 0 }, // New Mexico East
            { 3002, 0,  31.00, -106.15,      0,      0, 0.9999, 500000, 0 }, // New Mexico Central
            { 3003, 0,  31.00, -107.50,      0,      0, 0.9999166666666667, 500000, 0 }, // New Mexico West
            { 3101, 0,  40.00,  -74.20,      0,      0, 0.9999666666666667, 500000, 0 }, // New York East
            { 3102, 0,  40.00,  -76.35,      0,      0, 0.9999375, 500000, 0 }, // New York Central
            { 3103, 0,  40.00,  -78.35,      0,      0, 0.9999375, 500000, 0 }, // New York West
            { 3104, 1,  40.30,  -74.00,  41.02,  40.40, 1, 2000000, 100000 }, // New York Long Island
            { 3200, 1,  33.45,  -79.00,  36.10,  34.20, 1, 2000000, 0 }, // North Carolina
            { 3301, 1,  47.00, -100.30,  48.44,  47.26, 1, 2000000, 0 }, // North Dakota North
            { 3302, 1,  45.40, -100.30,  47.29,  46.11, 1, 2000000, 0 }, // North Dakota South
            { 3401, 1,  39.40,  -82.30,  41.42,  40.26, 1, 2000000, 0 }, // Ohio North
            { 3402, 1,  38.00,  -82.30,  40.02,  38.44, 1, 2000000, 0 }, // Ohio South
            { 3501, 1,  35.00,  -98.00,  36.46,  35.34, 1, 2000000, 0 }, // Oklahoma North
            { 3502, 1,  33.20,  -98.00,  35.14,  33.56, 1, 2000000, 0 }, // Oklahoma South
            { 3601, 1,  43.40, -120.30,  46.00,  44.20, 1, 2000000, 0 }, // Oregon North
            { 3602, 1,  41.40, -120.30,  44.00,  42.20, 1, 2000000, 0 }, // Oregon South
            { 3701, 1,  40.10,  -77.45,  41.57,  40.53, 1, 2000000, 0 }, // Pennsylvania North
            { 3702, 1,  39.20,  -77.45,  40.58,  39.56, 1, 2000000, 0 }, // Pennsylvania South
            { 3800, 0,  41.05,  -71.30,      0,      0, 0.99999375, 500000, 0 }, // Rhode Island
            { 3901, 1,  33.00,  -81.00,  34.58,  33.46, 1, 2000000, 0 }, // South Carolina North
            { 3902, 1,  31.50,  -81.00,  33.40,  32.20, 1, 2000000, 0 }, // South Carolina South
            { 4001, 1,  43.50, -100.00,  45.41,  44.25, 1, 2000000, 0 }, // South Dakota North
            { 4002, 1,  42.20, -100.20,  44.24,  42.50, 1, 2000000, 0 }, // South Dakota South
            { 4100, 1,  34.40,  -86.00,  36.25,  35.15, 1, 2000000, 100000 }, // Tennessee
            { 4201, 1,  34.00, -101.30,  36.11,  34.39, 1, 2000000, 0 }, // Texas North
            { 4202, 1,  31.40,  -97.30,  33.58,  32.08, 1, 2000000, 0 }, // Texas North Central
            { 4203, 1,  29.40, -100.20,  31.53,  30.07, 1, 2000000, 0 }, // Texas Central
            { 4204, 1,  27.50,  -99.00,  30.17,  28.23, 1, 2000000, 0 }, // Texas South Central
            { 4205, 1,  25.40,  -98.30,  27.50,  26.10, 1, 2000000, 0 }, // Texas South
            { 4301, 1,  40.20, -111.30,  41.47,  40.43, 1, 2000000, 0 }, // Utah North
            { 4302, 1,  38.20, -111.30,  40.39,  39.01, 1, 2000000, 0 }, // Utah Central
            { 4303, 1,  36.40, -111.30,  38.21,  37.13, 1, 2000000, 0 }, // Utah South
            { 4400, 0,  42.30,  -72.30,      0,      0, 0.9999642857142857, 500000, 0 }, // Vermont
            { 4501, 1,  37.40,  -78.30,  39.12,  38.02, 1, 2000000, 0 }, // Virginia North
            { 4502, 1,  36.20,  -78.30,  37.58,  36.46, 1, 2000000, 0 }, // Virginia South
            { 4601, 1,  47.00, -120.50,  48.44,  47.30, 1, 2000000, 0 }, // Washington North
            { 4602, 1,  45.20, -120.30,  47.20,  45.50, 1, 2000000, 0 }, // Washington South
            { 4701, 1,  38.30,  -79.30,  40.15,  39.00, 1, 2000000, 0 }, // West Virginia North
            { 4702, 1,  37.00,  -81.00,  38.53,  37.29, 1, 2000000, 0 }, // West Virginia South
            { 4801, 1,  45.10,  -90.00,  46.46,  45.34, 1, 2000000, 0 }, // Wisconsin North
            { 4802, 1,  43.50,  -90.00,  45.30,  44.15, 1, 2000000, 0 }, // Wisconsin Central
            { 4803, 1,  42.00,  -90.00,  44.04,  42.44, 1, 2000000, 0 }, // Wisconsin South
            { 4901, 0,  40.40, -105.10,      0,      0, 0.9999411764705882, 500000, 0 }, // Wyoming East
            { 4902, 0,  40.40, -107.20,      0,      0, 0.9999411764705882, 500000, 0 }, // Wyoming East Central
            { 4903, 0,  40.40, -108.45,      0,      0, 0.9999411764705882, 500000, 0 }, // Wyoming West Central
            { 4904, 0,  40.40, -110.05,      0,      0, 0.9999411764705882, 500000, 0 }, // Wyoming West
            { 5002, 0,  54.00, -142.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 2
            { 5003, 0,  54.00, -146.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 3
            { 5004, 0,  54.00, -150.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 4
            { 5005, 0,  54.00, -154.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 5
            { 5006, 0,  54.00, -158.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 6
            { 5007, 0,  54.00, -162.00,      0,      0, 0.9999, 700000, 0 }, // Alaska Zone 7
            { 5008, 0,  54.00, -166.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 8
            { 5009, 0,  54.00, -170.00,      0,      0, 0.9999, 600000, 0 }, // Alaska Zone 9
            { 5010, 1,  51.00, -176.00,  53.50,  51.50, 1, 3000000, 0 }, // Alaska Zone 10
            { 5101, 0,  18.50, -155.30,      0,      0, 0.9999666666666667, 500000, 0 }, // Hawaii 1
            { 5102, 0,  20.20, -156.40,      0,      0, 0.9999666666666667, 500000, 0 }, // Hawaii 2
            { 5103, 0,  21.10, -158.00,      0,      0, 0.99999, 500000, 0 }, // Hawaii 3
            { 5104, 0,  21.50, -159.30,      0,      0, 0.99999, 500000, 0 }, // Hawaii 4
            { 5105, 0,  21.40, -160.10,      0,      0, 1, 500000, 0 }, // Hawaii 5
            { 5201, 1,  17.50,  -66.26,  18.26,  18.02, 1, 500000, 0 }, // Puerto Rico and Virgin Islands
            { 5202, 1,  17.50,  -66.26,  18.26,  18.02, 1, 500000, 100000 }, // Virgin Islands St. Croix
            { 5300, 1, -14.16, -170.00, -14.16, -14.16, 1, 500000, 312234.65 }, // American Samoa
        };

        private static readonly double[,] m_spcs83 =
        {
            {  101, 0,  30.30,  -85.50,      0,      0, 0.99996, 200000, 0 }, // Alabama East
            {  102, 0,  30.00,  -87.30,      0,      0, 0.9999333333333333, 600000, 0 }, // Alabama West
            {  201, 0,  31.00, -110.10,      0,      0, 0.9999, 213360, 0 }, // Arizona East
            {  202, 0,  31.00, -111.55,      0,      0, 0.9999, 213360, 0 }, // Arizona Central
            {  203, 0,  31.00, -113.45,      0,      0, 0.9999333333333333, 213360, 0 }, // Arizona West
            {  301, 1,  34.20,  -92.00,  36.14,  34.56, 1, 400000, 0 }, // Arkansas North
            {  302, 1,  32.40,  -92.00,  34.46,  33.18, 1, 400000, 400000 }, // Arkansas South
            {  401, 1,  39.20, -122.00,  41.40,  40.00, 1, 2000000, 500000 }, // California I
            {  402, 1,  37.40, -122.00,  39.50,  38.20, 1, 2000000, 500000 }, // California II
            {  403, 1,  36.30, -120.30,  38.26,  37.04, 1, 2000000, 500000 }, // California III
            {  404, 1,  35.20, -119.00,  37.15,  36.00, 1, 2000000, 500000 }, // California IV
            {  405, 1,  33.30, -118.00,  35.28,  34.02, 1, 2000000, 500000 }, // California V
            {  406, 1,  32.10, -116.15,  33.53,  32.47, 1, 2000000, 500000 }, // California VI
            {  501, 1,  39.20, -105.30,  40.47,  39.43, 1, 914401.8289, 304800.6096 }, // Colorado North
            {  502, 1,  37.50, -105.30,  39.45,  38.27, 1, 914401.8289, 304800.6096 }, // Colorado Central
            {  503, 1,  36.40, -105.30,  38.26,  37.14, 1, 914401.8289, 304800.6096 }, // Colorado South
            {  600, 1,  40.50,  -72.45,  41.52,  41.12, 1, 304800.6096, 152400.3048 }, // Connecticut
            {  700, 0,  38.00,  -75.25,      0,      0, 0.999995, 200000, 0 }, // Delaware
            {  901, 0,  24.20,  -81.00,      0,      0, 0.9999411764705882, 200000, 0 }, // Florida East
            {  902, 0,  24.20,  -82.00,      0,      0, 0.9999411764705882, 200000, 0 }, // Florida West
            {  903, 1,  29.00,  -84.30,  30.45,  29.35, 1, 600000, 0 }, // Florida North
            { 1001, 0,  30.00,  -82.10,      0,      0, 0.9999, 200000, 0 }, // Georgia East
            { 1002, 0,  30.00,  -84.10,      0,      0, 0.9999, 700000, 0 }, // Georgia West
            { 1101, 0,  41.40, -112.10,      0,      0, 0.9999473684210526, 200000, 0 }, // Idaho East
            { 1102, 0,  41.40, -114.00,      0,      0, 0.9999473684210526, 500000, 0 }, // Idaho Central
            { 1103, 0,  41.40, -115.45,      0,      0, 0.9999333333333333, 800000, 0 }, // Idaho West
            { 1201, 0,  36.40,  -88.20,      0,      0, 0.999975, 300000, 0 }, // Illinois East
            { 1202, 0,  36.40,  -90.10,      0,      0, 0.9999411764705882, 700000, 0 }, // Illinois West
            { 1301, 0,  37.30,  -85.40,      0,      0, 0.9999666666666667, 100000, 250000 }, // Indiana East
            { 1302, 0,  37.30,  -87.05,      0,      0, 0.9999666666666667, 900000, 250000 }, // Indiana West
            { 1401, 1,  41.30,  -93.30,  43.16,  42.04, 1, 1500000, 1000000 }, // Iowa North
            { 1402, 1,  40.00,  -93.30,  41.47,  40.37, 1, 500000, 0 }, // Iowa South
            { 1501, 1,  38.20,  -98.00,  39.47,  38.43, 1, 400000, 0 }, // Kansas North
            { 1502, 1,  36.40,  -98.30,  38.34,  37.16, 1, 400000, 400000 }, // Kansas South
            { 1601, 1,  37.30,  -84.15,  38.58,  37.58, 1, 500000, 0 }, // Kentucky North
            { 1602, 1,  36.20,  -85.45,  37.56,  36.44, 1, 500000, 500000 }, // Kentucky South
            { 1701, 1,  30.30,  -92.30,  32.40,  31.10, 1, 1000000, 0 }, // Louisiana North
            { 1702, 1,  28.30,  -91.20,  30.42,  29.18, 1, 1000000, 0 }, // Louisiana South
            { 1703, 1,  25.30,  -91.20,  27.50,  26.10, 1, 1000000, 0 }, // Louisiana Offshore
            { 1801, 0,  43.40,  -68.30,      0,      0, 0.9999, 300000, 0 }, // Maine East
            { 1802, 0,  42.50,  -70.10,      0,      0, 0.9999666666666667, 900000, 0 }, // Maine West
            { 1900, 1,  37.40,  -77.00,  39.27,  38.18, 1, 400000, 0 }, // Maryland
            { 2001, 1,  41.00,  -71.30,  42.41,  41.43, 1, 200000, 750000 }, // Massachusetts Mainland
            { 2002, 1,  41.00,  -70.30,  41.29,  41.17, 1, 500000, 0 }, // Massachusetts Island
            { 2111, 1,  44.47,  -87.00,  47.05,  45.29, 1, 8000000, 0 }, // Michigan North
            { 2112, 1,  43.19,  -84.22,  45.42,  44.11, 1, 6000000, 0 }, // Michigan Central Lambert
            { 2113, 1,  41.30,  -84.22,  43.40,  42.06, 1, 4000000, 0 }, // Michigan South
            { 2201, 1,  46.30,  -93.06,  48.38,  47.02, 1, 800000, 100000 }, // Minnesota North
            { 2202, 1,  45.00,  -94.15,  47.03,  45.37, 1, 800000, 100000 }, // Minnesota Central
            { 2203, 1,  43.00,  -94.00,  45.13,  43.47, 1, 800000, 100000 }, // Minnesota South
            { 2301, 0,  29.30,  -88.50,      0,      0, 0.99995, 300000, 0 }, // Mississippi East
            { 2302, 0,  29.30,  -90.20,      0,      0, 0.99995, 700000, 0 }, // Mississippi West
            { 2401, 0,  35.50,  -90.30,      0,      0, 0.9999333333333333, 250000, 0 }, // Missouri East
            { 2402, 0,  35.50,  -92.30,      0,      0, 0.9999333333333333, 500000, 0 }, // Missouri Central
            { 2403, 0,  36.10,  -94.30,      0,      0, 0.9999411764705882, 850000, 0 }, // Missouri West
            { 2500, 1,  44.15, -109.30,  49.00,  45.00, 1, 600000, 0 }, // Montana
            { 2600, 1,  39.50, -100.00,  43.00,  40.00, 1, 500000, 0 }, // Nebraska
            { 2701, 0,  34.45, -115.35,      0,      0, 0.9999, 200000, 8000000 }, // Nevada East
            { 2702, 0,  34.45, -116.40,      0,      0, 0.9999, 500000, 6000000 }, // Nevada Central
            { 2703, 0,  34.45, -118.35,      0,      0, 0.9999, 800000, 4000000 }, // Nevada West
            { 2800, 0,  42.30,  -71.40,      0,      0, 0.9999666666666667, 300000, 0 }, // New Hampshire
            { 2900, 0,  38.50,  -74.30,      0,      0, 0.9999, 150000, 0 }, // New Jersey
            { 3001, 0,  31.00, -104.20,      0,      0, 0.9999090909090909, 165000, 0 }, // New Mexico East
            { 3002, 0,  31.00, -106.15,      0,      0, 0.9999, 500000, 0 }, // New Mexico Central
            { 3003, 0,  31.00, -107.50,      0,      0, 0.9999166666666667, 830000, 0 }, // New Mexico West
            { 3101, 0,  38.50,  -74.30,      0,      0, 0.9999, 150000, 0 }, // New York East
            { 3102, 0,  40.00,  -76.35,      0,      0, 0.9999375, 250000, 0 }, // New York Central
            { 3103, 0,  40.00,  -78.35,      0,      0, 0.9999375, 350000, 0 }, // New York West
            { 3104, 1,  40.10,  -74.00,  41.02,  40.40, 1, 300000, 0 }, // New York Long Island
            { 3200, 1,  33.45,  -79.00,  36.10,  34.20, 1, 609601.22, 0 }, // North Carolina
            { 3301, 1,  47.00, -100.30,  48.44,  47.26, 1, 600000, 0 }, // North Dakota North
            { 3302, 1,  45.40, -100.30,  47.29,  46.11, 1, 600000, 0 }, // North Dakota South
            { 3401, 1,  39.40,  -82.30,  41.42,  40.26, 1, 600000, 0 }, // Ohio North
            { 3402, 1,  38.00,  -82.30,  40.02,  38.44, 1, 600000, 0 }, // Ohio South
            { 3501, 1,  35.00,  -98.00,  36.46,  35.34, 1, 600000, 0 }, // Oklahoma North
            { 3502, 1,  33.20,  -98.00,  35.14,  33.56, 1, 600000, 0 }, // Oklahoma South
            { 3601, 1,  43.40, -120.30,  46.00,  44.20, 1, 2500000, 0 }, // Oregon North
            { 3602, 1,  41.40, -120.30,  44.00,  42.20, 1, 1500000, 0 }, // Oregon South
            { 3701, 1,  40.10,  -77.45,  41.57,  40.53, 1, 600000, 0 }, // Pennsylvania North
            { 3702, 1,  39.20,  -77.45,  40.58,  39.56, 1, 600000, 0 }, // Pennsylvania South
            { 3800, 0,  41.05,  -71.30,      0,      0, 0.99999375, 100000, 0 }, // Rhode Island
            { 3900, 1,  31.50,  -81.00,  34.50,  32.30, 1, 609600, 0 }, // South Carolina
            { 4001, 1,  43.50, -100.00,  45.41,  44.25, 1, 600000, 0 }, // South Dakota North
            { 4002, 1,  42.20, -100.20,  44.24,  42.50, 1, 600000, 0 }, // South Dakota South
            { 4100, 1,  34.20,  -86.00,  36.25,  35.15, 1, 600000, 0 }, // Tennessee
            { 4201, 1,  34.00, -101.30,  36.11,  34.39, 1, 200000, 1000000 }, // Texas North
            { 4202, 1,  31.40,  -98.30,  33.58,  32.08, 1, 600000, 2000000 }, // Texas North Central
            { 4203, 1,  29.40, -100.20,  31.53,  30.07, 1, 700000, 3000000 }, // Texas Central
            { 4204, 1,  27.50,  -99.00,  30.17,  28.23, 1, 600000, 4000000 }, // Texas South Central
            { 4205, 1,  25.40,  -98.30,  27.50,  26.10, 1, 300000, 5000000 }, // Texas South
            { 4301, 1,  40.20, -111.30,  41.47,  40.43, 1, 500000, 1000000 }, // Utah North
            { 4302, 1,  38.20, -111.30,  40.39,  39.01, 1, 500000, 2000000 }, // Utah Central
            { 4303, 1,  36.40, -111.30,  38.21,  37.13, 1, 500000, 3000000 }, // Utah South
            { 4400, 0,  42.30,  -72.30,      0,      0, 0.9999642857142857, 500000, 0 }, // Vermont
            { 4501, 1,  37.40,  -78.30,  39.12,  38.02, 1, 3500000, 2000000 }, // Virginia North
            { 4502, 1,  36.20,  -78.30,  37.58,  36.46, 1, 3500000, 1000000 }, // Virginia South
            { 4601, 1,  47.00, -120.50,  48.44,  47.30, 1, 500000, 0 }, // Washington North
            { 4602, 1,  45.20, -120.30,  47.20,  45.50, 1, 500000, 0 }, // Washington South
            { 4701, 1,  38.30,  -79.30,  40.15,  39.00, 1, 600000, 0 }, // West Virginia North
            { 4702, 1,  37.00,  -81.00,  38.53,  37.29, 1, 600000, 0 }, // West Virginia South
            { 4801, 1,  45.10,  -90.00,  46.46,  45.34, 1, 600000, 0 }, // Wisconsin North
            { 4802, 1,  43.50,  -90.00,  45.30,  44.15, 1, 600000, 0 }, // Wisconsin Central
            { 4803, 1,  42.00,  -90.00,  44.04,  42.44, 1, 600000, 0 }, // Wisconsin South
            { 4901, 0,  40.30, -105.10,      0,      0, 0.9999375, 200000, 0 }, // Wyoming East
            { 4902, 0,  40.30, -107.20,      0,      0, 0.9999375, 400000, 100000 }, // Wyoming East Central
            { 4903, 0,  40.30, -108.45,      0,      0, 0.9999375, 600000, 0 }, // Wyoming West Central
            { 4904, 0,  40.30, -110.05,      0,      0, 0.9999375, 800000, 100000 }, // Wyoming West
            { 5002, 0,  54.00, -142.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 2
            { 5003, 0,  54.00, -146.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 3
            { 5004, 0,  54.00, -150.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 4
            { 5005, 0,  54.00, -154.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 5
            { 5006, 0,  54.00, -158.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 6
            { 5007, 0,  54.00, -162.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 7
            { 5008, 0,  54.00, -166.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 8
            { 5009, 0,  54.00, -170.00,      0,      0, 0.9999, 500000, 0 }, // Alaska Zone 9
            { 5010, 1,  51.00, -176.00,  53.50,  51.50, 1, 1000000, 0 }, // Alaska Zone 10
            { 5101, 0,  18.50, -155.30,      0,      0, 0.9999666666666667, 500000, 0 }, // Hawaii 1
            { 5102, 0,  20.20, -156.40,      0,      0, 0.9999666666666667, 500000, 0 }, // Hawaii 2
            { 5103, 0,  21.10, -158.00,      0,      0, 0.99999, 500000, 0 }, // Hawaii 3
            { 5104, 0,  21.50, -159.30,      0,      0, 0.99999, 500000, 0 }, // Hawaii 4
            { 5105, 0,  21.40, -160.10,      0,      0, 1, 500000, 0 }, // Hawaii 5
            { 5200, 1,  17.50,  -66.26,  18.26,  18.02, 1, 200000, 200000 }, // Puerto Rico and Virgin Islands
        };

        /// <summary>
        /// WGS 84 at latitude and longitude 0, on the UTM grid, no zone yet.
        /// </summary>
        public gtDatumCalc()
        {
            longitude      = 0 ;
            latitude       = 0 ;
            altitude       = 0 ;
            easting        = 0 ;
            northing       = 0 ;
            datumInx       = DATUM_WGS84 ;
            gridInx        = GRID_UTM ;
            zoneNum        = 0 ;
            fixed_utm_zone = 0 ;
        }

        public gtDatumCalc( gtDatumCalc src )
        {
            longitude      = src.longitude ;
            latitude       = src.latitude ;
            altitude       = src.altitude ;
            easting        = src.easting ;
            northing       = src.northing ;
            datumInx       = src.datumInx ;
            gridInx        = src.gridInx ;
            zoneNum        = src.zoneNum ;
            fixed_utm_zone = src.fixed_utm_zone ;
        }

        /// <summary>
        /// Lambert conic t-function tan(pi/4 - lat/2) divided by ((1 - e sin lat)/(1 + e sin
        /// lat))^(e/2). Here lat is in radians and e is the eccentricity, not e squared.
        /// </summary>
        private double m_lambert_t(double lat, double e)				
        {																
            double a, sinphi; 
            sinphi = Math.Sin(lat);
            a = Math.Pow((1 - sinphi * e)/(sinphi * e + 1), e*0.5);  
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

        /// <summary>
        /// Moves latitude, longitude and ellipsoid height from the current datum into datum
        /// new_inx (1 to 27) by the standard Molodensky formulae, through WGS 84: the old datum's
        /// shift forward, then the new datum's backward. The grid values are not touched.
        /// </summary>
        public unsafe void ChangeDatum( short new_inx )
        {
            m_clear_err();
            if ( new_inx < 1 || new_inx > 27 || datumInx < 1 || datumInx > 27 )
            {
                m_set_err(10003,Module.ERRMSG_UNKNOWN_DATUM);
                return ;
            }
            if ( new_inx == datumInx )
                return ;

            m_molodensky( datumInx, true ) ;  // to WGS 84
            m_molodensky( new_inx, false ) ;  // from WGS 84
            datumInx = new_inx ;
        }

        /// <summary>
        /// Easting, northing and zone from latitude and longitude, on the ellipsoid of the current
        /// datum (NZMG on its own International 1924). UTM grids take the fixed zone, else the
        /// zone of the longitude, and add 10000000 m of northing south of the equator. State Plane
        /// uses zoneNum and sets the invalid-zone error when the system has no such zone; a grid
        /// whose projection is not known here sets the unknown-grid error. On error the grid
        /// values are left as they were.
        /// </summary>
        public unsafe void CalcGrid()
        {
            double a, e2, x, y ;
            short  zone ;

            m_clear_err();
            if ( !m_ellipsoid( out a, out e2 ) )
                return ;

            if ( m_utm_grid() )
            {
                zone = fixed_utm_zone ;
                if ( zone == 0 )
                    zone = m_utm_zone( longitude ) ;
                m_tm_to_grid( a, e2, 0, m_utm_lon0( zone ), 0.9996, latitude, longitude, out x, out y ) ;
                zoneNum  = zone ;
                easting  = x + 500000 ;
                northing = latitude < 0 ? y + 10000000 : y ;
            }
            else if ( gridInx == GRID_SPCS27 || gridInx == GRID_SPCS83 )
            {
                double[,] tbl = m_spcs_table() ;
                short inx = m_spcs_inx( tbl, zoneNum ) ;
                if ( inx == -1 )
                {
                    m_set_err(10003,Module.ERRMSG_INVALID_ZONE);
                    return ;
                }
                if ( tbl[ inx, 1 ] == 0 )
                    m_tm_to_grid( a, e2, m_dm_rad( tbl[ inx, 2 ] ), m_dm_rad( tbl[ inx, 3 ] ), tbl[ inx, 6 ],
                                  latitude, longitude, out x, out y ) ;
                else
                    m_lcc_to_grid( a, e2, tbl, inx, latitude, longitude, out x, out y ) ;
                double unit = gridInx == GRID_SPCS27 ? FEET_PER_METRE : 1.0 ;
                easting  = x * unit + tbl[ inx, 7 ] ;
                northing = y * unit + tbl[ inx, 8 ] ;
            }
            else if ( gridInx == GRID_NZMG )
            {
                gtNzmg.geod_to_grid( latitude, longitude, out northing, out easting ) ;
            }
            else
                m_set_err(10003,Module.ERRMSG_UNKNOWN_GRID);
        }

        /// <summary>
        /// Latitude and longitude from easting and northing in zoneNum, the reverse of CalcGrid.
        /// UTM takes the hemisphere from the sign of the latitude held so far (north when 0).
        /// The same errors as CalcGrid, and the invalid-zone error for a UTM zone outside 1 to
        /// 60; latitude and longitude are then left as they were.
        /// </summary>
        public unsafe void CalcLongLat()
        {
            double a, e2, lat, lon ;

            m_clear_err();
            if ( !m_ellipsoid( out a, out e2 ) )
                return ;

            if ( m_utm_grid() )
            {
                if ( zoneNum < 1 || zoneNum > 60 )
                {
                    m_set_err(10003,Module.ERRMSG_INVALID_ZONE);
                    return ;
                }
                m_tm_to_lonlat( a, e2, 0, m_utm_lon0( zoneNum ), 0.9996, easting - 500000,
                                latitude < 0 ? northing - 10000000 : northing, out lat, out lon ) ;
            }
            else if ( gridInx == GRID_SPCS27 || gridInx == GRID_SPCS83 )
            {
                double[,] tbl = m_spcs_table() ;
                short inx = m_spcs_inx( tbl, zoneNum ) ;
                if ( inx == -1 )
                {
                    m_set_err(10003,Module.ERRMSG_INVALID_ZONE);
                    return ;
                }
                double unit = gridInx == GRID_SPCS27 ? FEET_PER_METRE : 1.0 ;
                double x = ( easting - tbl[ inx, 7 ] ) / unit ;
                double y = ( northing - tbl[ inx, 8 ] ) / unit ;
                if ( tbl[ inx, 1 ] == 0 )
                    m_tm_to_lonlat( a, e2, m_dm_rad( tbl[ inx, 2 ] ), m_dm_rad( tbl[ inx, 3 ] ), tbl[ inx, 6 ],
                                    x, y, out lat, out lon ) ;
                else
                    m_lcc_to_lonlat( a, e2, tbl, inx, x, y, out lat, out lon ) ;
            }
            else if ( gridInx == GRID_NZMG )
            {
                gtNzmg.grid_to_geod( northing, easting, out lat, out lon ) ;
            }
            else
            {
                m_set_err(10003,Module.ERRMSG_UNKNOWN_GRID);
                return ;
            }
            latitude  = lat ;
            longitude = lon ;
        }

        /// <summary>
        /// The zone in use as digits: the UTM zone (following the longitude unless fixed), the
        /// four-digit State Plane zone code, grid 29's zone; empty for a grid without zones or a
        /// zone the grid does not have.
        /// </summary>
        public gtString GetZoneStr()
        {
            string s = "" ;
            m_clear_err();
            if ( m_utm_grid() )
            {
                if ( fixed_utm_zone == 0 )
                    zoneNum = m_utm_zone( longitude ) ;
                s = zoneNum.ToString( System.Globalization.CultureInfo.InvariantCulture ) ;
            }
            else if ( ( gridInx == GRID_SPCS27 || gridInx == GRID_SPCS83 ) && m_spcs_inx( m_spcs_table(), zoneNum ) != -1 )
                s = zoneNum.ToString( "0000", System.Globalization.CultureInfo.InvariantCulture ) ;
            else if ( gridInx == 29 && zoneNum >= 1 && zoneNum <= 10 )
                s = zoneNum.ToString( System.Globalization.CultureInfo.InvariantCulture ) ;
            return new gtString( s ) ;
        }

        // row of a State Plane 1927 zone code, -1 if there is no such zone
        public short GetSpcs27Inx( short zone )
        {
            return m_spcs_inx( m_spcs27, zone ) ;
        }

        // row of a State Plane 1983 zone code, -1 if there is no such zone
        public short GetSpcs83Inx( short zone )
        {
            return m_spcs_inx( m_spcs83, zone ) ;
        }

        private static short m_spcs_inx( double[,] tbl, short zone )
        {
            for ( short i = 0 ; i < tbl.GetLength( 0 ) ; i++ )
                if ( tbl[ i, 0 ] == zone )
                    return i ;
            return -1 ;
        }

        private double[,] m_spcs_table()
        {
            return gridInx == GRID_SPCS27 ? m_spcs27 : m_spcs83 ;
        }

        // grids in UTM zones: transverse Mercator, scale 0.9996, 6 degree zones
        private bool m_utm_grid()
        {
            switch ( gridInx )
            {
                case 1: case 2: case 13: case 15: case 16: case 28: case 32: case 33: case 47:
                    return true ;
            }
            return false ;
        }

        // UTM zone 1 to 60 of a longitude in radians
        private static short m_utm_zone( double lon )
        {
            double deg = lon * 57.29577951308232 ;
            deg -= Math.Floor( ( deg + 180 ) / 360 ) * 360 ;   // into -180 to 180
            int zone = ( int ) Math.Floor( ( deg + 180 ) / 6 ) + 1 ;
            if ( zone > 60 )
                zone = 60 ;
            return ( short ) zone ;
        }

        // central meridian of a UTM zone, radians
        private static double m_utm_lon0( short zone )
        {
            return ( zone * 6 - 183 ) * 0.017453292519943295 ;
        }

        // degrees.minutes as in the State Plane tables (30.30 is 30 degrees 30 minutes) to radians
        private static double m_dm_rad( double dm )
        {
            double deg = Math.Truncate( dm ) ;
            double min = Math.Round( ( dm - deg ) * 100 ) ;
            return ( deg + min / 60 ) * 0.017453292519943295 ;
        }

        // longitude difference wrapped into -pi to pi
        private static double m_dlon( double lon, double lon0 )
        {
            double d = lon - lon0 ;
            while ( d > Math.PI )
                d -= 2 * Math.PI ;
            while ( d < -Math.PI )
                d += 2 * Math.PI ;
            return d ;
        }

        // semi-major axis and eccentricity squared of the current datum; unknown datum error if none
        private unsafe bool m_ellipsoid( out double a, out double e2 )
        {
            a  = 0 ;
            e2 = 0 ;
            if ( datumInx < 1 || datumInx > 27 )
            {
                m_set_err(10003,Module.ERRMSG_UNKNOWN_DATUM);
                return false ;
            }
            double f = 1 / m_datums[ datumInx - 1, 1 ] ;
            a  = m_datums[ datumInx - 1, 0 ] ;
            e2 = f * ( 2 - f ) ;
            return true ;
        }

        /// <summary>
        /// One standard Molodensky step between datum inx and WGS 84 on latitude, longitude and
        /// altitude: to WGS 84 with the datum's shift, or from it with the shift reversed.
        /// </summary>
        private void m_molodensky( short inx, bool to_wgs84 )
        {
            double a0 = m_datums[ inx - 1, 0 ], f0 = 1 / m_datums[ inx - 1, 1 ] ;
            double a1 = m_datums[ DATUM_WGS84 - 1, 0 ], f1 = 1 / m_datums[ DATUM_WGS84 - 1, 1 ] ;
            double dx = m_datums[ inx - 1, 2 ], dy = m_datums[ inx - 1, 3 ], dz = m_datums[ inx - 1, 4 ] ;
            double a, f ;
            if ( to_wgs84 )
            {
                a = a0 ;
                f = f0 ;
            }
            else
            {
                a  = a1 ;
                f  = f1 ;
                a1 = a0 ;
                f1 = f0 ;
                dx = -dx ;
                dy = -dy ;
                dz = -dz ;
            }
            double da = a1 - a, df = f1 - f ;
            double e2 = f * ( 2 - f ), b = a * ( 1 - f ) ;
            double sphi = Math.Sin( latitude ), cphi = Math.Cos( latitude ) ;
            double slam = Math.Sin( longitude ), clam = Math.Cos( longitude ) ;
            double w  = 1 - e2 * sphi * sphi ;
            double rn = a / Math.Sqrt( w ) ;               // prime vertical radius
            double rm = a * ( 1 - e2 ) / ( w * Math.Sqrt( w ) ) ; // meridian radius
            double h  = altitude ;

            double dlat = ( -dx * sphi * clam - dy * sphi * slam + dz * cphi
                            + da * rn * e2 * sphi * cphi / a
                            + df * ( rm * a / b + rn * b / a ) * sphi * cphi ) / ( rm + h ) ;
            double dlon = ( -dx * slam + dy * clam ) / ( ( rn + h ) * cphi ) ;
            double dh   = dx * cphi * clam + dy * cphi * slam + dz * sphi
                          - da * a / rn + df * b / a * rn * sphi * sphi ;

            latitude  += dlat ;
            longitude += dlon ;
            altitude  += dh ;
        }

        /// <summary>
        /// Transverse Mercator (Snyder's series) from lat/lon to x, y in metres before false
        /// easting and northing.
        /// </summary>
        private void m_tm_to_grid( double a, double e2, double lat0, double lon0, double k0,
                                   double lat, double lon, out double x, out double y )
        {
            double ep2 = e2 / ( 1 - e2 ) ;
            double s = Math.Sin( lat ), c = Math.Cos( lat ), t = Math.Tan( lat ) ;
            double N = a / Math.Sqrt( 1 - e2 * s * s ) ;
            double T = t * t, C = ep2 * c * c, A = m_dlon( lon, lon0 ) * c ;
            double A2 = A * A ;

            x = k0 * N * A * ( 1 + A2 / 6 * ( 1 - T + C
                + A2 / 20 * ( 5 - 18 * T + T * T + 72 * C - 58 * ep2 ) ) ) ;
            y = k0 * ( m_transverse_M( lat, e2, a ) - m_transverse_M( lat0, e2, a )
                + N * t * A2 * ( 0.5 + A2 / 24 * ( 5 - T + 9 * C + 4 * C * C
                + A2 / 30 * ( 61 - 58 * T + T * T + 600 * C - 330 * ep2 ) ) ) ) ;
        }

        // the inverse of m_tm_to_grid
        private void m_tm_to_lonlat( double a, double e2, double lat0, double lon0, double k0,
                                     double x, double y, out double lat, out double lon )
        {
            double ep2 = e2 / ( 1 - e2 ), e4 = e2 * e2 ;
            double M  = m_transverse_M( lat0, e2, a ) + y / k0 ;
            double mu = M / ( a * ( 1 - e2 * 0.25 - e4 * 0.046875 - e4 * e2 * 0.01953125 ) ) ;
            double r  = Math.Sqrt( 1 - e2 ) ;
            double e1 = ( 1 - r ) / ( 1 + r ) ;
            double e12 = e1 * e1 ;
            double phi1 = mu + ( 1.5 * e1 - 27.0 / 32 * e1 * e12 ) * Math.Sin( 2 * mu )
                        + ( 21.0 / 16 * e12 - 55.0 / 32 * e12 * e12 ) * Math.Sin( 4 * mu )
                        + 151.0 / 96 * e1 * e12 * Math.Sin( 6 * mu )
                        + 1097.0 / 512 * e12 * e12 * Math.Sin( 8 * mu ) ;

            double s = Math.Sin( phi1 ), c = Math.Cos( phi1 ), t = Math.Tan( phi1 ) ;
            double w  = 1 - e2 * s * s ;
            double N1 = a / Math.Sqrt( w ) ;
            double R1 = a * ( 1 - e2 ) / ( w * Math.Sqrt( w ) ) ;
            double T1 = t * t, C1 = ep2 * c * c ;
            double D  = x / ( N1 * k0 ), D2 = D * D ;

            lat = phi1 - N1 * t / R1 * D2 * ( 0.5 - D2 / 24 * ( 5 + 3 * T1 + 10 * C1 - 4 * C1 * C1 - 9 * ep2
                - D2 / 30 * ( 61 + 90 * T1 + 298 * C1 + 45 * T1 * T1 - 252 * ep2 - 3 * C1 * C1 ) ) ) ;
            lon = lon0 + D * ( 1 - D2 / 6 * ( 1 + 2 * T1 + C1
                - D2 / 20 * ( 5 - 2 * C1 + 28 * T1 - 3 * C1 * C1 + 8 * ep2 + 24 * T1 * T1 ) ) ) / c ;
        }

        /// <summary>
        /// Lambert conformal conic constants of State Plane row inx: cone n, a k F, and rho at the
        /// latitude of origin. One standard parallel when both are equal.
        /// </summary>
        private void m_lcc_consts( double a, double e2, double[,] tbl, short inx,
                                   out double n, out double akF, out double rho0 )
        {
            double e    = Math.Sqrt( e2 ) ;
            double lat0 = m_dm_rad( tbl[ inx, 2 ] ), lat1 = m_dm_rad( tbl[ inx, 4 ] ), lat2 = m_dm_rad( tbl[ inx, 5 ] ) ;
            double m1   = m_lambert_m( lat1, e2 ), t1 = m_lambert_t( lat1, e ) ;
            if ( lat1 == lat2 )
                n = Math.Sin( lat1 ) ;
            else
                n = ( Math.Log( m1 ) - Math.Log( m_lambert_m( lat2, e2 ) ) )
                  / ( Math.Log( t1 ) - Math.Log( m_lambert_t( lat2, e ) ) ) ;
            akF  = a * tbl[ inx, 6 ] * m1 / ( n * Math.Pow( t1, n ) ) ;
            rho0 = akF * Math.Pow( m_lambert_t( lat0, e ), n ) ;
        }

        private void m_lcc_to_grid( double a, double e2, double[,] tbl, short inx,
                                    double lat, double lon, out double x, out double y )
        {
            double n, akF, rho0 ;
            m_lcc_consts( a, e2, tbl, inx, out n, out akF, out rho0 ) ;
            double rho   = akF * Math.Pow( m_lambert_t( lat, Math.Sqrt( e2 ) ), n ) ;
            double theta = n * m_dlon( lon, m_dm_rad( tbl[ inx, 3 ] ) ) ;
            x = rho * Math.Sin( theta ) ;
            y = rho0 - rho * Math.Cos( theta ) ;
        }

        // the inverse of m_lcc_to_grid; latitude by iterating the conformal latitude relation
        private void m_lcc_to_lonlat( double a, double e2, double[,] tbl, short inx,
                                      double x, double y, out double lat, out double lon )
        {
            double n, akF, rho0 ;
            m_lcc_consts( a, e2, tbl, inx, out n, out akF, out rho0 ) ;
            double sg    = n < 0 ? -1 : 1 ;
            double rho   = sg * Math.Sqrt( x * x + ( rho0 - y ) * ( rho0 - y ) ) ;
            double theta = Math.Atan2( sg * x, sg * ( rho0 - y ) ) ;
            double t     = Math.Pow( rho / akF, 1 / n ) ;
            double e     = Math.Sqrt( e2 ) ;

            lat = Math.PI / 2 - 2 * Math.Atan( t ) ;
            for ( int i = 0 ; i < 20 ; i++ )
            {
                double es  = e * Math.Sin( lat ) ;
                double nxt = Math.PI / 2 - 2 * Math.Atan( t * Math.Pow( ( 1 - es ) / ( 1 + es ), e * 0.5 ) ) ;
                bool done  = Math.Abs( nxt - lat ) < 1e-12 ;
                lat = nxt ;
                if ( done )
                    break ;
            }
            lon = theta / n + m_dm_rad( tbl[ inx, 3 ] ) ;
        }
        
    }
}
