/*
 * Mutable Lab triple; CxColorManager clamps L to 0..100 and A, B to ±128 on ICC paths.
 */
namespace Drasator
{
    public struct CxLABColor
    {
        public double L;

        public double A;

        public double B;

        public CxLABColor(double l, double a, double b)
        {
            this.L = l;
            this.A = a;
            this.B = b;
        }
    }
}
