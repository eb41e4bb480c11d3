/*
 * Tests the colour conversions. The analytic sRGB-to-LCh path is checked against known values for
 * pure red and blue. The ICC transforms are checked on single colours and on a four-byte-per-pixel
 * image. The nearest-lookup search is checked on both a hit and a miss.
 */
using System.Collections.Generic;
using Drasator;
using Xunit;

public class ColorManagerTests
{
    [Fact]
    public void Converts_colours_and_images_and_finds_the_closest_lookup()
    {
        // The colour manager is shared, and this points it at the profiles copied into the build
        // output. The numbers 1 and 2 passed to the transforms below choose among those profiles.
        var icc = TestSupport.Icc();
        var orange = new CxRGBColor(200, 100, 50);

        // Analytic sRGB -> XYZ -> Lab (D65) -> LCh.
        var lch = CxColorManager.transformSRGBColorToCIELCHColorOBS2D65(new CxRGBColor(255, 0, 0));
        Assert.Equal(53.24, lch.L, 1);
        Assert.Equal(104.55, lch.C, 1);
        Assert.Equal(40.0, lch.H, 0);

        // ICC transforms; both device profiles are sRGB here.
        var srgb = icc.transformNanoRGBToICCProfiledsRGB(orange, 1);
        Assert.Equal(new[] { 200.0, 100, 50 }, new[] { srgb.R, srgb.G, srgb.B }, new Near(0.5));
        var grey = icc.transformNanoRGBToICCProfiledLab(new CxRGBColor(128, 128, 128), 2);
        Assert.Equal(new[] { 53.6, 0, 0 }, new[] { grey.L, grey.A, grey.B }, new Near(0.5));
        var white = icc.transformNanoRGBToICCProfiledCMYK(new CxRGBColor(255, 255, 255), 1);
        var black = icc.transformNanoRGBToICCProfiledCMYK(new CxRGBColor(0, 0, 0), 2);
        Assert.Equal(new[] { 0.0, 0, 0, 0 }, new[] { white.C, white.M, white.Y, white.K });
        Assert.True(black.K > 80);

        // Four pixels of four bytes each. Only the bytes at offsets 1 to 3 of each pixel are
        // compared, and each must stay within 1 of its input: for example, 200 may come back as
        // 199 to 201.
        var image = new byte[] { 255, 200, 100, 50, 255, 0, 255, 0, 255, 10, 20, 30, 255, 255, 255, 255 };
        var profiled = icc.transformNanoImageToICCProfiledImage(image, 2, 1);
        for (var i = 0; i < 16; i++)
            if (i % 4 != 0) Assert.InRange(profiled[i], image[i] - 1, image[i] + 1);

        var lookups = new List<ColorLookup>
        {
            new ColorLookup("0;0;255;0;0;255;32.30;79.19;-107.86"),
            new ColorLookup("255;0;0;255;0;0;53.24;80.09;67.20")
        };
        // (250, 5, 5) lies next to the red entry. Item2 must be that very entry, and Item1 its
        // distance, which must not exceed 5.
        var closest = CxColorManager.GetClosestColor(new CxRGBColor(250, 5, 5), lookups);
        Assert.Same(lookups[1], closest.Item2);
        Assert.InRange(closest.Item1, 0.0, 5.0);
    }

    [Fact]
    public void GetClosestColor_without_an_entry_within_5_returns_minus_one()
    {
        var lookups = new List<ColorLookup> { new ColorLookup("255;0;0;255;0;0;53.24;80.09;67.20") };
        // Blue is far from the only entry. The result is -1 paired with a lookup whose profiled L
        // is 0, so Item2 is not null and callers can read it without a check.
        var closest = CxColorManager.GetClosestColor(new CxRGBColor(0, 0, 255), lookups);
        Assert.Equal(-1.0, closest.Item1);
        Assert.Equal(0.0, closest.Item2.LabProfiled.L);
    }

    [Fact]
    public void Lch_hue_of_a_negative_angle_is_taken_from_360()
    {
        // For blue, atan2(b, a) with a = 79.19 and b = -107.86 is about -53.7 degrees. The test
        // expects it moved into 0 to 360: -53.7 + 360 = 306.3.
        var lch = CxColorManager.transformSRGBColorToCIELCHColorOBS2D65(new CxRGBColor(0, 0, 255));
        Assert.Equal(306.3, lch.H, 1);
    }
}
