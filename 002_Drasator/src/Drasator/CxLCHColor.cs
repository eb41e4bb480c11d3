/*
 * Triple filled by LabToLCH: L copied from Lab, C the chroma, H hue in degrees.
 */
namespace Drasator
{
    public struct CxLCHColor
    {
        public double L;

        public double C;

        public double H;

        public CxLCHColor(double l, double c, double h)
        {
            this.L = l;
            this.C = c;
            this.H = h;
        }
    }
}
