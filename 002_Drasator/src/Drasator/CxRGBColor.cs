/*
 * Mutable color of three doubles behind plain properties; nothing clamps them, though
 * CxColorManager uses 0..255.
 */
namespace Drasator
{
    public struct CxRGBColor
    {
        private double red;

        private double green;

        private double blue;

        public double R
        {
            get => this.red;
            set => this.red = value;
        }

        public double G
        {
            get => this.green;
            set => this.green = value;
        }

        public double B
        {
            get => this.blue;
            set => this.blue = value;
        }

        /// <summary>
        /// The this() call zero-fills the fields, which C# requires before a struct constructor
        /// calls property setters.
        /// </summary>
        public CxRGBColor(double r, double g, double b)
            : this()
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }
    }
}
