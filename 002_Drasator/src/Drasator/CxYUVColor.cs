/*
 * Mutable value type holding three public doubles, Y, U and V, assigned unchecked by its
 * constructor.
 */
namespace Drasator
{
    public struct CxYUVColor
    {
        public double Y;

        public double U;

        public double V;

        public CxYUVColor(double y, double u, double v)
        {
            this.Y = y;
            this.U = u;
            this.V = v;
        }
    }
}
