/*
 * Mutable XYZ triple; SRGBToXYZ fills it on a 0..100 scale where D65 white has Y=100.
 */
namespace Drasator
{
    public struct CxXYZColor
    {
        public double X;

        public double Y;

        public double Z;

        public CxXYZColor(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }
}
