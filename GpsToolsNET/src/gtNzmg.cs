namespace GpsToolsNET {

    internal class gtNzmg {

        /* complex arithmetic */

        private static unsafe nz_complex* cadd(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            cr->r = c1->r + c2->r;
            cr->i = c1->i + c2->i;

            return cr;
        }

        private static unsafe nz_complex* csub(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            cr->r = c1->r - c2->r;
            cr->i = c1->i - c2->i;

            return cr;
        }
        private static unsafe nz_complex* cscale(nz_complex* cr, nz_complex* c1, double sc)
        {
            cr->r = c1->r * sc;
            cr->i = c1->i * sc;

            return cr;
        }

        private static unsafe nz_complex* cmult(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            double r = c1->r * c2->r - c1->i * c2->i;
            double i = c1->r * c2->i + c1->i * c2->r;
            cr->r = r;
            cr->i = i;

            return cr;
        }

        private static unsafe nz_complex* cdiv(nz_complex* cr, nz_complex* c1, nz_complex* c2)
        {
            double d = c2->r * c2->r + c2->i * c2->i;
            double r = (c1->r * c2->r + c1->i * c2->i) / d;
            double i = (c1->i * c2->r - c1->r * c2->i) / d;
            cr->r = r;
            cr->i = i;

            return cr;
        }

        /* New Zealand Map Grid: published constants on the International 1924 ellipsoid */

        private const double a = 6378388.0;
        private const double n0 = 6023150.0;
        private const double e0 = 2510000.0;
        private const double lt0 = -41.0;                      // degrees
        private const double ln0 = 173.0 * 0.017453292519943295; // radians

        // latitude (units of 1e5 arc seconds) to isometric latitude (radians)
        private static readonly double[] cfi = {
            0.6399175073, -0.1358797613, 0.063294409, -0.02526853, 0.0117879,
            -0.0055161, 0.0026906, -0.001333, 0.00067, -0.00034 };

        // isometric latitude (radians) back to latitude (units of 1e5 arc seconds)
        private static readonly double[] cfl = {
            1.5627014243, 0.5185406398, -0.03333098, -0.1052906, -0.0368594,
            0.007317, 0.01220, 0.00394, -0.0013 };

        // complex B coefficients: real and imaginary parts
        private static readonly double[] cfb1 = {
            0.7557853228, 0.249204646, -0.001541739, -0.10162907, -0.26623489, -0.6870983 };
        private static readonly double[] cfb2 = {
            0.0, 0.003371507, 0.041058560, 0.01727609, -0.36249218, -1.1651967 };

        // complex C coefficients of the first inverse guess: real and imaginary parts
        private static readonly double[] cfc1 = {
            1.3231270439, -0.577245789, 0.508307513, -0.15094762, 1.01418179, 1.9660549 };
        private static readonly double[] cfc2 = {
            0.0, -0.007809598, -0.112208952, 0.18200602, 1.64497696, 2.5127645 };

        // sum of c[k] z^(k+1) by Horner's rule
        private static unsafe nz_complex* cpoly(nz_complex* cr, nz_complex* z, double[] c1, double[] c2)
        {
            nz_complex c;
            cr->r = 0;
            cr->i = 0;
            for (int k = c1.Length - 1; k >= 0; k--)
            {
                c.r = c1[k];
                c.i = c2[k];
                cmult(cr, cadd(cr, cr, &c), z);
            }

            return cr;
        }

        /// <summary>
        /// Latitude and longitude in radians (NZGD 49) to NZMG northing and easting in metres.
        /// </summary>
        public static unsafe void geod_to_grid(double lt, double ln, out double n, out double e)
        {
            nz_complex z0, z1;
            double dlt = (lt * 57.29577951308232 - lt0) * 0.036;   // 1e5 arc seconds
            double dps = 0, pw = 1;
            for (int k = 0; k < cfi.Length; k++)
            {
                pw *= dlt;
                dps += cfi[k] * pw;
            }
            z0.r = dps;
            z0.i = ln - ln0;
            while (z0.i > System.Math.PI)
                z0.i -= 2 * System.Math.PI;
            while (z0.i < -System.Math.PI)
                z0.i += 2 * System.Math.PI;

            cpoly(&z1, &z0, cfb1, cfb2);
            n = n0 + z1.r * a;
            e = e0 + z1.i * a;
        }

        /// <summary>
        /// NZMG northing and easting in metres to latitude and longitude in radians (NZGD 49):
        /// a first guess by the C series, then Newton steps on the B series.
        /// </summary>
        public static unsafe void grid_to_geod(double n, double e, out double lt, out double ln)
        {
            nz_complex z0, z1, num, den, pw, t, c;
            z0.r = (n - n0) / a;
            z0.i = (e - e0) / a;
            cpoly(&z1, &z0, cfc1, cfc2);

            for (int it = 0; it < 20; it++)
            {
                // z1 = (z0 + sum (k-1) B_k z1^k) / (sum k B_k z1^(k-1)), k = 1..6
                num = z0;
                den.r = cfb1[0];
                den.i = cfb2[0];
                pw.r = 1;
                pw.i = 0;
                for (int k = 2; k <= cfb1.Length; k++)
                {
                    c.r = cfb1[k - 1];
                    c.i = cfb2[k - 1];
                    cmult(&pw, &pw, &z1);                      // z1^(k-1)
                    cadd(&den, &den, cscale(&t, cmult(&t, &c, &pw), k));
                    cmult(&t, &t, &z1);                        // k B_k z1^k
                    cadd(&num, &num, cscale(&t, &t, (k - 1) / (double)k));
                }
                cdiv(&t, &num, &den);
                csub(&pw, &t, &z1);
                z1 = t;
                if (pw.r * pw.r + pw.i * pw.i < 1e-24)
                    break;
            }

            double dlt = 0, pwr = 1;
            for (int k = 0; k < cfl.Length; k++)
            {
                pwr *= z1.r;
                dlt += cfl[k] * pwr;
            }
            lt = (lt0 + dlt / 0.036) * 0.017453292519943295;
            ln = ln0 + z1.i;
        }

    };

    /// <summary>
    /// A complex number for the map grid series: r real part, i imaginary part.
    /// </summary>
    internal struct nz_complex {
        public double r;
        public double i;
    }
}
