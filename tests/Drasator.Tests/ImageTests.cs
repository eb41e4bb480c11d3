/*
 * Tests main-colour extraction on 224x224 bitmaps and the mean colour over a window of a raw GRBG
 * image. Picture fills a bitmap from a colour function and adds small noise from a seeded
 * generator, so every run draws the same pixels. The main-colour tests need the ICC profiles and
 * OpenCvSharp's native library.
 */
using System;
using System.Drawing;
using System.Linq;
using Drasator;
using Xunit;

public class ImageTests
{
    private static Bitmap Picture(Func<int, int, Color> colourAt)
    {
        // Seed 7 makes the noise repeatable. Next(-3, 4) excludes its upper bound, so each channel
        // moves by -3 to +3.
        var random = new Random(7);
        var bitmap = new Bitmap(224, 224);
        for (var x = 0; x < 224; x++)
        for (var y = 0; y < 224; y++)
        {
            var c = colourAt(x, y);
            int n() => random.Next(-3, 4);
            // Every colour these tests pass lies between 3 and 252 per channel, so adding the
            // noise keeps FromArgb inside 0 to 255.
            bitmap.SetPixel(x, y, Color.FromArgb(c.R + n(), c.G + n(), c.B + n()));
        }
        return bitmap;
    }

    [X64Fact]
    public void Main_colours_of_a_two_colour_picture()
    {
        TestSupport.Icc();
        // The left half is one colour and the right half the other. Both must be found within 8
        // per channel, with profiled red within 1 of red.
        var picture = Picture((x, y) => x < 112 ? Color.FromArgb(200, 60, 40) : Color.FromArgb(40, 80, 190));

        var colours = CxImage.GetMainColorsFromUiImage(picture, 1);

        Assert.Equal(2, colours.Count);
        foreach (var expected in new[] { Color.FromArgb(200, 60, 40), Color.FromArgb(40, 80, 190) })
            Assert.Contains(colours, c => Math.Abs(c.Red - expected.R) < 8 && Math.Abs(c.Green - expected.G) < 8
                                          && Math.Abs(c.Blue - expected.B) < 8 && Math.Abs(c.ProfiledRed - c.Red) < 1);
    }

    [X64Fact]
    public void A_dark_picture_gives_the_mean_of_its_centre()
    {
        TestSupport.Icc();
        // A patch too small to count as a colour of its own covers the central 40x40 window.
        var picture = Picture((x, y) => x >= 88 && x < 136 && y >= 88 && y < 136
            ? Color.FromArgb(40, 50, 58) : Color.FromArgb(20, 30, 40));

        // The 48x48 patch covers the whole central 40x40 window. The expected result is the patch
        // colour 40, 50, 58 after rounding, with the ±3 noise averaged out, while the darker
        // surround is not returned.
        var colours = CxImage.GetMainColorsFromUiImage(picture, 1);

        Assert.Single(colours);
        Assert.Equal(new[] { 40, 50, 58 }, new[] { colours[0].Red, colours[0].Green, colours[0].Blue }.Select(v => (int) Math.Round(v)));
    }

    [X64Fact]
    public void A_white_picture_gives_white()
    {
        TestSupport.Icc();
        var picture = new Bitmap(224, 224);
        using (var graphics = Graphics.FromImage(picture)) graphics.Clear(Color.White);

        var colours = CxImage.GetMainColorsFromUiImage(picture, 1);

        // Calling Single also checks that a uniform picture yields exactly one colour.
        Assert.Equal(new[] { 255, 255, 255 }, new[] { colours.Single().Red, colours.Single().Green, colours.Single().Blue }.Select(v => (int) Math.Round(v)));
    }

    [Fact]
    public void Medium_colour_between_two_points_of_a_raw_image()
    {
        var image = new CxImage();
        image.InitEmptyRawImageWithRegGain(1, 1, 1, 224, 224, CxImage.RawMatrixStartType.RawMatrixStartTypeGrbg);
        // GRBG: red sites on even rows and odd columns, blue on odd rows and even columns.
        for (var y = 0; y < 224; y++)
        for (var x = 0; x < 224; x++)
            image.SetGrayColor(y % 2 == 0 ? (x % 2 == 1 ? 90 : 150) : (x % 2 == 0 ? 210 : 150 + x % 4), y * 224 + x);

        // The corners (92, 92) and (132, 132) bound the central 40x40 window of the 224-pixel
        // image.
        var colour = image.GetMediumColorOnRawImageFromPosition(new ImagePoint { X = 92, Y = 92 },
            new ImagePoint { X = 132, Y = 132 });

        Assert.Equal(90, colour.R);
        Assert.Equal(151, colour.G);
        Assert.Equal(210, colour.B);
    }
}
