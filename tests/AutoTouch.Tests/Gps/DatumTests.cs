using System;
using GpsToolsNET;
using Xunit;

namespace AutoTouch.Tests.Gps
{
    // gtDatumCalc on its own: expected values computed with PROJ (cs2cs, and cct's molodensky).
    public unsafe class DatumTests
    {
        const double Deg = Math.PI / 180;

        static gtDatumCalc At(short datum, short grid, short zone, double latDeg, double lonDeg)
        {
            var dc = new gtDatumCalc();
            dc.datumInx = datum;
            dc.gridInx = grid;
            dc.zoneNum = zone;
            dc.latitude = latDeg * Deg;
            dc.longitude = lonDeg * Deg;
            return dc;
        }

        // grid -> geographic starting from a position in the right hemisphere but elsewhere
        static void Back(gtDatumCalc dc, double e, double n, double latDeg, double lonDeg, double tolDeg)
        {
            dc.easting = e;
            dc.northing = n;
            dc.latitude = Math.Sign(latDeg) * 1e-6;
            dc.longitude = 0;
            dc.CalcLongLat();
            Assert.Equal(0, dc.GetErrNum());
            Assert.Equal(latDeg, dc.latitude / Deg, tolDeg);
            Assert.Equal(lonDeg, dc.longitude / Deg, tolDeg);
        }

        [Theory]
        [InlineData(48.8583701, 2.2944813, "31", 448250.5989, 5411951.5989)]      // EPSG:32631
        [InlineData(-33.8567844, 151.2152967, "56", 334900.2343, 6252290.4776)]   // EPSG:32756
        public void Utm_FollowsLongitudeZoneBothWays(double lat, double lon, string zone, double e, double n)
        {
            var dc = At(gtDatumCalc.DATUM_WGS84, gtDatumCalc.GRID_UTM, 0, lat, lon);
            Assert.Equal(zone, dc.GetZoneStr().NETGetString());
            dc.CalcGrid();
            Assert.Equal(0, dc.GetErrNum());
            Assert.Equal(e, dc.easting, 3);
            Assert.Equal(n, dc.northing, 3);
            Back(dc, e, n, lat, lon, 1e-8);
        }

        [Fact]
        public void Utm_FixedZoneIsUsedOutsideIt()
        {
            var dc = At(gtDatumCalc.DATUM_WGS84, 13, 0, 60.0, 18.5);   // zone 34 by longitude
            dc.fixed_utm_zone = 33;
            dc.CalcGrid();
            Assert.Equal(33, dc.zoneNum);
            Assert.Equal(695161.1727, dc.easting, 2);    // EPSG:32633
            Assert.Equal(6656575.8591, dc.northing, 2);
        }

        [Fact]
        public void ChangeDatum_MovesLatLonAndHeightByMolodenskyBothWays()
        {
            var dc = At(gtDatumCalc.DATUM_WGS84, gtDatumCalc.GRID_UTM, 0, 40, -100);
            dc.altitude = 100;

            dc.ChangeDatum(2);   // NAD 27 (CONUS): Clarke 1866, -8 160 176
            Assert.Equal(0, dc.GetErrNum());
            Assert.Equal(2, dc.datumInx);
            Assert.Equal(39.9999905007, dc.latitude / Deg, 9);
            Assert.Equal(-99.9995823867, dc.longitude / Deg, 9);
            Assert.Equal(135.21590, dc.altitude, 4);

            dc.ChangeDatum(gtDatumCalc.DATUM_WGS84);
            Assert.Equal(39.9999999698, dc.latitude / Deg, 9);
            Assert.Equal(-99.9999999733, dc.longitude / Deg, 9);
            Assert.Equal(99.99982, dc.altitude, 4);
        }

        [Theory]
        // SPCS 27 California V, Lambert conic, US survey feet on NAD 27 (EPSG:26745)
        [InlineData(gtDatumCalc.GRID_SPCS27, 2, 405, "0405", 34.0522, -118.2437, 1926178.6713, 201045.6795)]
        // SPCS 83 Alabama East, transverse Mercator, metres on NAD 83 (EPSG:26929)
        [InlineData(gtDatumCalc.GRID_SPCS83, 5, 101, "0101", 32.3668, -86.3, 156081.2025, 207072.6332)]
        public void StatePlane_ZoneBothWays(short grid, short datum, short zone, string zoneStr,
                                            double lat, double lon, double e, double n)
        {
            var dc = At(datum, grid, zone, lat, lon);
            dc.CalcGrid();
            Assert.Equal(0, dc.GetErrNum());
            Assert.Equal(e, dc.easting, 3);
            Assert.Equal(n, dc.northing, 3);
            Assert.Equal(zoneStr, dc.GetZoneStr().NETGetString());
            Back(dc, e, n, lat, lon, 1e-9);
        }

        [Theory]
        [InlineData(-41.2865, 174.7762, 2658777.2366, 5989819.7802)]   // EPSG:27200 from NZGD 49
        [InlineData(-46.9, 168.0, 2128839.9528, 5356105.4297)]
        public void Nzmg_BothWays(double lat, double lon, double e, double n)
        {
            var dc = At(6, gtDatumCalc.GRID_NZMG, 0, lat, lon);   // 6: NZGD 49
            dc.CalcGrid();
            Assert.Equal(0, dc.GetErrNum());
            Assert.Equal(e, dc.easting, 3);
            Assert.Equal(n, dc.northing, 3);
            Assert.Equal("", dc.GetZoneStr().NETGetString());
            Back(dc, e, n, lat, lon, 1e-8);
        }

        [Fact]
        public void UnknownGridOrZone_SetsItsErrorAndKeepsValues()
        {
            Assert.Equal(-1, new gtDatumCalc().GetSpcs27Inx(5001));   // Alaska 1 is oblique Mercator
            Assert.Equal(-1, new gtDatumCalc().GetSpcs83Inx(9999));

            var dc = At(gtDatumCalc.DATUM_WGS84, 29, 3, 10, 10);   // grid 29: projection unknown
            dc.easting = 1;
            dc.northing = 2;
            dc.CalcGrid();
            Assert.Equal(10003, dc.GetErrNum());
            Assert.Equal((IntPtr) Module.ERRMSG_UNKNOWN_GRID, Desc(dc));
            Assert.Equal(1, dc.easting);
            dc.CalcLongLat();
            Assert.Equal((IntPtr) Module.ERRMSG_UNKNOWN_GRID, Desc(dc));
            Assert.Equal(10, dc.latitude / Deg, 12);

            dc = At(5, gtDatumCalc.GRID_SPCS83, 33, 10, 10);   // a UTM zone number, no State Plane zone
            dc.CalcLongLat();
            Assert.Equal(10003, dc.GetErrNum());
            Assert.Equal((IntPtr) Module.ERRMSG_INVALID_ZONE, Desc(dc));
            Assert.Equal(10, dc.longitude / Deg, 12);
        }

        // the error text pointers
        static IntPtr Desc(gtError err)
        {
            IntPtr p = (IntPtr) err.GetErrDesc();
            Assert.NotEqual(IntPtr.Zero, p);
            return p;
        }
    }
}
