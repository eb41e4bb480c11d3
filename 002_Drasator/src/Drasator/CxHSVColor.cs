/*
 * Mutable value type of three public doubles, H, S and V, assigned unchecked.
 */
namespace Drasator
{
    public struct CxHSVColor
    {
        public double H;

        public double S;

        public double V;

        public CxHSVColor(double h, double s, double v)
        {
            this.H = h;
            this.S = s;
            this.V = v;
        }
    }
}
