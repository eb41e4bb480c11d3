/*
 * Holds the four doubles that CxColorManager's CMYK conversions fill; the constructor assigns them
 * without range checks.
 */
namespace Drasator
{
    public struct CxCMYKColor
    {
        public double C;

        public double M;

        public double Y;

        public double K;

        public CxCMYKColor(double c, double m, double y, double k)
        {
            this.C = c;
            this.M = m;
            this.Y = y;
            this.K = k;
        }
    }
}
