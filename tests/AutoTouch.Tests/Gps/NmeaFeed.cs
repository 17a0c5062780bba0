using System.Reflection;
using GpsToolsNET;

namespace AutoTouch.Tests.Gps
{
    /// <summary>
    /// Sample sentences, and the engine's parse loop as it runs after its licence check: the text
    /// goes into the engine's own parser, and each sentence found raises the engine's events.
    /// </summary>
    internal static class NmeaFeed
    {
        public const string RMC = "$GPRMC,123519,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*6A";
        public const string BadRMC = "$GPRMC,123520,A,5000.000,N,01131.000,E,022.4,084.4,230394,003.1,W*6A";
        public const string GGA = "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47";
        public const string GLL = "$GPGLL,4916.45,N,12311.12,W,225444,A,*1D";
        public const string GSV1 = "$GPGSV,2,1,07,01,40,083,46,02,17,308,41,12,07,344,39,14,22,228,45*7A";
        public const string GSV2 = "$GPGSV,2,2,07,18,05,123,30,22,60,045,48,31,11,200,*4A";
        public const string GSA = "$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39";
        public const string VTG = "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K*48";

        /// <summary>Every kind once, with a bad-checksum RMC among them.</summary>
        public static string All()
        {
            return Lines(RMC, BadRMC, GGA, GLL, GSV1, GSV2, GSA, VTG);
        }

        public static string Lines(params string[] sentences)
        {
            return string.Join("\r\n", sentences) + "\r\n";
        }

        public static void Feed(gtEngine engine, string text)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            gtNmeaParser parser = (gtNmeaParser) typeof(gtEngine).GetField("m_pNmeaParser", flags).GetValue(engine);
            MethodInfo raise = typeof(gtEngine).GetMethod("m_raise_nmea_events", flags);
            if (parser.Write(new gtString(text)))
                while (parser.Parse())
                    raise.Invoke(engine, new object[] { parser.ReadSentence() });
        }

        public static gtPosition Position(string lat, string latHemi, string lon, string lonHemi, double alt, double geoid)
        {
            return new gtPosition(new gtString(lat), new gtString(latHemi), new gtString(lon), new gtString(lonHemi),
                alt, geoid, new gtEngine().GetGpsDatum());
        }
    }
}
