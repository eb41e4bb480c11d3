using System;
using System.Globalization;

namespace Drasator
{
    /// <summary>
    /// A reference colour read from 9 ';'-separated invariant numbers in the order of ColorsArray:
    /// raw RGB, profiled RGB, then profiled Lab, the part GetClosestColor compares against.
    /// </summary>
    public class ColorLookup
    {
        public CxLABColor LabProfiled;

        public ColorLookup(string values)
        {
            var parts = values.Split(';');
            LabProfiled = new CxLABColor(Double.Parse(parts[6], CultureInfo.InvariantCulture),
                Double.Parse(parts[7], CultureInfo.InvariantCulture),
                Double.Parse(parts[8], CultureInfo.InvariantCulture));
        }
    }
}
