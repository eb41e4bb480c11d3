/*
 * Mutable value type of three public doubles, H, S and L, assigned unchecked.
 */
namespace Drasator
{
    public struct CxHSLColor
    {
        public double H;

        public double S;

        public double L;

        public CxHSLColor(double h, double s, double l)
        {
            this.H = h;
            this.S = s;
            this.L = l;
        }
    }
}
