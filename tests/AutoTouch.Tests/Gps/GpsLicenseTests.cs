using System;
using System.Reflection;
using GpsToolsNET;
using Xunit;

namespace AutoTouch.Tests.Gps
{
    public class GpsLicenseTests
    {
        [Fact]
        public void PlaceholderKeyIsRefusedWithoutThrowing()
        {
            new License().LicenseKey = "YOUR_GPSTOOLS_LICENSE_KEY";

            gtLicense license = new gtLicense();
            Assert.False(license.LicenseKey(null));
            Assert.Equal(10001, license.GetErrNum());
        }

        [Fact]
        public void PublicParsePortAndDatumRefuseWithTheLicenceError()
        {
            using (NmeaParser parser = new NmeaParser())
            {
                Assert.Equal("Invalid license key", Assert.Throws<Exception>(() => parser.Parse(NmeaFeed.Lines(NmeaFeed.RMC))).Message);
                Assert.Equal("Invalid license key", Assert.Throws<Exception>(() => parser.PortEnabled = true).Message);
            }
            Assert.Equal("Invalid license key", Assert.Throws<Exception>(() => new Position().Datum = 2).Message);
        }

        [Fact]
        public void KeysThatBreakTheRuleAreRefused()
        {
            gtLicense license = new gtLicense();
            MethodInfo encode = typeof(gtLicense).GetMethod("m_en_char", BindingFlags.NonPublic | BindingFlags.Instance);
            // Digits that decode well, but whose first check number, 98, no remainder mod 97 can be.
            string digits = "1234567890129899";
            char[] key = new char[16];
            for (int i = 0; i < 16; i++)
                key[i] = (char) (sbyte) encode.Invoke(license, new object[] { (sbyte) digits[i], (sbyte) ((i * 23 + 11) % 62) });

            Assert.False(license.LicenseKey(new string(key)));
            Assert.False(license.LicenseKey(new string(key).Substring(1)));
            Assert.False(license.LicenseKey(new string(key).Replace(key[0], '_')));
            Assert.False(license.LicenseKey(null));
        }
    }
}
