namespace GpsToolsNET {
    using Microsoft.VisualC;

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

    };
}
