using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using GpsToolsNET;
using Xunit;

namespace AutoTouch.Tests.Gps
{
    public class NmeaEngineTests
    {
        private readonly gtEngine m_engine = new gtEngine();
        private readonly List<GpsFix> m_fixes = new List<GpsFix>();
        private readonly List<Movement> m_movements = new List<Movement>();
        private readonly List<Satellites> m_satellites = new List<Satellites>();
        private readonly List<Quality> m_qualities = new List<Quality>();
        private readonly List<string> m_sentences = new List<string>();

        public NmeaEngineTests()
        {
            m_engine.CallbackGpsFix = f => m_fixes.Add(new GpsFix(f));
            m_engine.CallbackMovement = m => m_movements.Add(new Movement(m));
            m_engine.CallbackSatellites = s => m_satellites.Add(new Satellites(s));
            m_engine.CallbackQuality = q => m_qualities.Add(new Quality(q));
            m_engine.CallbackGeneric = s => m_sentences.Add(new NmeaSentence(s).Command);
        }

        [Fact]
        public void TextOfEverySentenceGivesFixesMovementSatellitesAndQuality()
        {
            NmeaFeed.Feed(m_engine, NmeaFeed.All());

            // The bad-checksum RMC is dropped: seven sentences, three of them fixes.
            Assert.Equal(new[] { "RMC", "GGA", "GLL", "GSV", "GSV", "GSA", "VTG" }, m_sentences);
            Assert.Equal(3, m_fixes.Count);

            GpsFix rmc = m_fixes[0];
            Assert.Equal(1, rmc.FixType);
            Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 19), rmc.UTC);
            Assert.Equal(48.1173, rmc.Position.Latitude, 6);
            Assert.Equal(11.516667, rmc.Position.Longitude, 6);

            GpsFix gga = m_fixes[1];
            Assert.Equal(2, gga.FixType);
            Assert.Equal(new DateTime(1, 1, 1, 12, 35, 19), gga.UTC);
            Assert.Equal(48.1173, gga.Position.Latitude, 6);
            Assert.Equal(545.4, gga.Position.Altitude(0), 6);

            GpsFix gll = m_fixes[2];
            Assert.Equal(1, gll.FixType);
            Assert.Equal(new DateTime(1, 1, 1, 22, 54, 44), gll.UTC);
            Assert.Equal(49.274167, gll.Position.Latitude, 6);
            Assert.Equal(-123.185333, gll.Position.Longitude, 6);

            // RMC and VTG move; VTG's variation is its true less its magnetic track.
            Assert.Equal(2, m_movements.Count);
            Assert.Equal(22.4, m_movements[0].Speed(0), 6);
            Assert.Equal(22.4 * 1.1507771555, m_movements[0].Speed(3), 6);
            Assert.Equal(84.4, m_movements[0].Heading, 6);
            Assert.Equal(-3.1, m_movements[0].MagneticVariation, 6);
            Assert.Equal(5.5, m_movements[1].Speed(0), 6);
            Assert.Equal(54.7, m_movements[1].Heading, 6);
            Assert.Equal(20.3, m_movements[1].MagneticVariation, 6);

            // The two GSV messages make one list of seven.
            Satellites sats = Assert.Single(m_satellites);
            Assert.Equal(7, sats.Count);
            Satellite first = sats.Item(1);
            Assert.Equal(new short[] { 1, 40, 83, 46 }, new[] { first.ID, first.Elevation, first.Azimuth, first.SNR });
            Satellite last = sats.Item(7);
            Assert.Equal(new short[] { 31, 11, 200, 0 }, new[] { last.ID, last.Elevation, last.Azimuth, last.SNR });

            Quality quality = Assert.Single(m_qualities);
            Assert.Equal(new[] { 2.5, 1.3, 2.1 }, new[] { quality.PDOP, quality.HDOP, quality.VDOP });
        }

        [Fact]
        public void SentencesWithoutAFixRaiseNoFixAndNoMovement()
        {
            // RMC status V, GGA quality 0, VTG mode N (not valid), and a sentence of no known type.
            NmeaFeed.Feed(m_engine, NmeaFeed.Lines(
                "$GPRMC,235959,V,3352.128,S,15112.558,E,,,,,*14",
                "$GPGGA,000001,3352.128,S,15112.558,E,0,00,,,M,,M,,*43",
                "$GPVTG,054.7,T,034.4,M,005.5,N,010.2,K,N*2A",
                "$GPZDA,201530.00,04,07,2002,00,00*60"));

            Assert.Equal(new[] { "RMC", "GGA", "VTG", "ZDA" }, m_sentences);
            Assert.Empty(m_fixes);
            Assert.Empty(m_movements);
        }

        [Fact]
        public void NoFixRmcStillReadsWithTimeOnlyAndSouthernPosition()
        {
            gtNmeaSentence sentence = new gtNmeaSentence(new gtString("$GPRMC,235959,V,3352.128,S,15112.558,E,,,,,*14"));
            NmeaRMC rmc = new NmeaRMC(new gtNmeaRMC(sentence, m_engine.GetGpsDatum()));

            Assert.False(rmc.Valid);
            // An empty date field is no date: the time stands on 1 January of year 1.
            Assert.Equal(new DateTime(1, 1, 1, 23, 59, 59), rmc.UTC);
            Assert.Equal(-33.8688, rmc.Position.Latitude, 6);
            Assert.Equal(0, rmc.GroundSpeed(0));
        }

        [Fact]
        public void SentencesReadWholeAcrossTheEndOfTheRingBuffer()
        {
            gtNmeaParser parser = new gtNmeaParser();
            // Ten GGA lines of 67 bytes pass the 512-byte mark inside the eighth.
            for (int i = 0; i < 10; i++)
            {
                Assert.True(parser.Write(new gtString(NmeaFeed.Lines(NmeaFeed.GGA))));
                Assert.True(parser.Parse());
                Assert.Equal(NmeaFeed.GGA, parser.ReadSentence().GetSentence().NETGetString());
            }
            // A line not yet ended gives no sentence.
            parser.Write(new gtString(NmeaFeed.GLL));
            Assert.False(parser.Parse());
        }

        [Fact]
        public unsafe void ARawBlockLongerThan32767BytesIsWrittenWhole()
        {
            gtNmeaParser parser = new gtNmeaParser();
            // 580 GGA lines, 38860 bytes, as one large read from a log file.
            byte[] block = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat(NmeaFeed.Lines(NmeaFeed.GGA), 580)));
            bool written = false;
            Thread writer = new Thread(() => { fixed (byte* p = block) written = parser.Write((sbyte*) p, block.Length); });
            writer.IsBackground = true;
            writer.Start();
            Assert.True(writer.Join(5000) && written);
            Assert.True(parser.Parse());
            Assert.Equal(NmeaFeed.GGA, parser.ReadSentence().GetSentence().NETGetString());
        }

        [Fact]
        public void ASatelliteListIsBuiltAgainWhenTheNextCycleStartsAtMessageOne()
        {
            gtSatellites satellites = new gtSatellites();
            for (int cycle = 0; cycle < 2; cycle++)
            {
                Assert.False(satellites.Build(new gtNmeaSentence(new gtString(NmeaFeed.GSV1))));
                Assert.True(satellites.Build(new gtNmeaSentence(new gtString(NmeaFeed.GSV2))));
                Assert.Equal(7, satellites.GetCount());
            }
        }

        [Fact]
        public void FieldAndCommandStringsHandedOutOutliveTheirSentence()
        {
            gtNmeaSentence sentence = new gtNmeaSentence(new gtString(NmeaFeed.GGA));
            gtString field = sentence.GetField(1);
            gtString command = sentence.GetCmdStr();
            Assert.Equal(0, sentence.Release());
            sentence.Destroy();
            // The caller's reference is the last one left.
            Assert.Equal(new[] { 0, 0 }, new[] { field.Release(), command.Release() });
        }

        [Fact]
        public void WrappersThrowTheErrorTextOfTheirInternalObject()
        {
            NmeaFeed.Feed(m_engine, NmeaFeed.Lines(NmeaFeed.RMC, NmeaFeed.GSV1, NmeaFeed.GSV2));

            Assert.Equal("Invalid argument", Assert.Throws<Exception>(() => m_movements[0].Speed(4)).Message);
            Assert.Equal("Index out of bounds", Assert.Throws<Exception>(() => m_satellites[0].Item(8)).Message);
            Assert.Equal("Invalid argument", Assert.Throws<Exception>(() => m_fixes[0].Position.LatitudeString(1)).Message);
            Assert.Equal("Unknown baud rate", Assert.Throws<Exception>(() => new NmeaParser().BaudRate = 1234).Message);
        }
    }
}
