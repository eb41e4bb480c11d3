/*
 * Every setter is private, so InitCc4ColorWithRed is the only way to fill a reading, and a new
 * instance reads zero throughout until it runs. The method sends the same raw input and version
 * through separate profile conversions, so the profiled RGB, Lab and CMYK results don't depend on
 * one another.
 */
namespace Drasator
{
    /// <summary>
    /// One colour read by the device: its raw RGB and the values CxColorManager profiles from it
    /// for the nano model version (sRGB, Lab and CMYK through the ICC profiles, LCh from the
    /// profiled sRGB).
    /// </summary>
    public class CxColorcatchColor
    {
        public double Red { get; private set; }
        public double Green { get; private set; }
        public double Blue { get; private set; }
        public double ProfiledRed { get; private set; }
        public double ProfiledGreen { get; private set; }
        public double ProfiledBlue { get; private set; }
        public double ProfiledL { get; private set; }
        public double ProfiledA { get; private set; }
        public double ProfiledB { get; private set; }
        public double ProfiledLCHL { get; private set; }
        public double ProfiledLCHC { get; private set; }
        public double ProfiledLCHH { get; private set; }
        public int ProfiledC { get; private set; }
        public int ProfiledM { get; private set; }
        public int ProfiledY { get; private set; }
        public int ProfiledK { get; private set; }

        public CxColorcatchColor()
        {
        }

        public void InitCc4ColorWithRed(double r, double g, double b, int nanoVersion)
        {
            var manager = CxColorManager.Instance;
            var raw = new CxRGBColor(r, g, b);
            Red = r;
            Green = g;
            Blue = b;

            var rgb = manager.transformNanoRGBToICCProfiledsRGB(raw, nanoVersion);
            ProfiledRed = rgb.R;
            ProfiledGreen = rgb.G;
            ProfiledBlue = rgb.B;

            var lab = manager.transformNanoRGBToICCProfiledLab(raw, nanoVersion);
            ProfiledL = lab.L;
            ProfiledA = lab.A;
            ProfiledB = lab.B;

            // A static call with no version argument, so the device profile reaches LCh only
            // through the profiled sRGB passed in.
            var lch = CxColorManager.transformSRGBColorToCIELCHColorOBS2D65(rgb);
            ProfiledLCHL = lch.L;
            ProfiledLCHC = lch.C;
            ProfiledLCHH = lch.H;

            var cmyk = manager.transformNanoRGBToICCProfiledCMYK(raw, nanoVersion);
            // Each cast truncates toward zero with no rounding or clamping, e.g. 37.9 becomes 37
            // and -0.4 becomes 0.
            ProfiledC = (int) cmyk.C;
            ProfiledM = (int) cmyk.M;
            ProfiledY = (int) cmyk.Y;
            ProfiledK = (int) cmyk.K;
        }
    }
}
