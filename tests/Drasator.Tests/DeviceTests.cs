/*
 * Runs the device class end to end against a simulated USB device. UsbBus plugs and unplugs it,
 * sets the colours it sees and presses its button, while the tests follow the reported states in
 * order. Each test copies the build's ICC profiles into its own temporary folder and passes that
 * folder as both folder arguments, so nanos.xml and drasator.log appear there and are read back.
 * States arrive on another thread, so every access to the list takes its lock, and seen records
 * how far the waits have consumed the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CyUSB;
using Drasator;
using Xunit;
using State = Drasator.CxDefinitions.DeviceState;

/// <summary>
/// Drasator as its host uses it, with the simulated device of the CyUSB stand-in: UsbBus plugs it
/// and places colours in front of it.
/// </summary>
public class DeviceTests : IDisposable
{
    /// <summary>
    /// xunit creates a new instance for each test, so every test gets a fresh folder and none sees
    /// another's calibration or log.
    /// </summary>
    private readonly string resources = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly List<State> states = new List<State>();
    /// <summary>
    /// Index just past the last state WaitFor matched. Later waits search from here, so a state
    /// reported twice is matched once per wait, in order.
    /// </summary>
    private int seen;
    private Drasator.Drasator drasator;

    public DeviceTests()
    {
        Directory.CreateDirectory(resources);
        foreach (var profile in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"), "*.icc"))
            File.Copy(profile, Path.Combine(resources, Path.GetFileName(profile)));
    }

    public void Dispose()
    {
        // Every test calls Start, so drasator is set here. The device is disposed before the
        // simulated one is unplugged, and the folder is deleted after both.
        drasator.DisposeNano();
        UsbBus.Unplug();
        Directory.Delete(resources, true);
    }

    private void Start()
    {
        // Drasator starts its scheduler as an async void method: under xunit's synchronization
        // context the test would wait for it to end, which it does only when the device goes.
        SynchronizationContext.SetSynchronizationContext(null);
        drasator = new Drasator.Drasator(true, resources, resources);
        // The event value is cast to the state enum. The lock keeps this handler from adding while
        // WaitFor is searching the list.
        drasator.NanoStateChanged += (s, e) => { lock (states) states.Add((State) e.NanoState); };
    }

    /// <summary>Waits for the state to be reported after the one last waited for.</summary>
    private void WaitFor(State state)
    {
        // Polls for up to 60 seconds. On a timeout the assertion fails, with the awaited state in
        // its message.
        Assert.True(SpinWait.SpinUntil(() =>
        {
            lock (states)
            {
                // The search starts at seen, so a state that an earlier wait already matched does
                // not satisfy a later wait for the same state.
                var at = states.IndexOf(state, seen);
                if (at >= 0) seen = at + 1;
                return at >= 0;
            }
        }, TimeSpan.FromSeconds(60)), "waited for " + state);
    }

    private void CalibrateOn(Color tile)
    {
        // The scene is set first so that calibration reads this tile. The wait only confirms that
        // calibration began, and callers then wait for Calibrated or NotCalibrated.
        UsbBus.Scene = new[] { tile };
        drasator.CalibrateNano();
        WaitFor(State.DeviceStateCalibrating);
    }

    [Fact]
    public void Constructor_connects_the_plugged_device_and_reads_its_identity()
    {
        // The device is plugged before the constructor runs, so the reported sequence is
        // AlreadyConnected, Connected, Free. The streaming test plugs after Start and sees
        // Connecting instead.
        UsbBus.Plug();
        Start();
        WaitFor(State.DeviceStateAlreadyConnected);
        WaitFor(State.DeviceStateConnected);
        WaitFor(State.DeviceStateFree);

        // The identity strings are the simulated device's answers. The serial must also reach the
        // log file in the folder given to the constructor.
        Assert.Equal("NANO00042", drasator.GetSerialNumber());
        Assert.Equal("NANO", drasator.GetModelInfo());
        Assert.Equal("362", drasator.GetHardwareVersion());
        Assert.Equal("215", drasator.GetSoftwareVersion());
        Assert.Equal("0112", drasator.GetCpldInfo());
        Assert.Contains("NANO00042", File.ReadAllText(Path.Combine(resources, "drasator.log")));
    }

    [Fact]
    public void CalibrateNano_on_white_searches_the_exposure_and_stores_the_gains_and_fails_on_dark()
    {
        UsbBus.Plug();
        Start();
        WaitFor(State.DeviceStateFree);

        CalibrateOn(Color.White);
        WaitFor(State.DeviceStateCalibrated);
        // White saturates green at the starting exposure: the search shortens it (3012 below 9)
        // until green reads 250-251, and the green gain brings that to 255 x 1.07.
        var nano = XDocument.Load(Path.Combine(resources, "nanos.xml")).Descendants("nano").Single();
        Assert.Equal("NANO00042", nano.Element("serial").Value);
        Assert.InRange(int.Parse(nano.Element("registervalue3012").Value), 1, 8);
        // 255 x 1.07 = 272.85, and 272.85 / 251 = 1.087 while 272.85 / 250 = 1.091, which gives
        // this range. Parsing with the invariant culture keeps the test independent of the
        // machine's decimal separator.
        Assert.InRange(double.Parse(nano.Element("greengain").Value, CultureInfo.InvariantCulture), 1.087, 1.092);

        // A dark grey tile is expected to fail calibration: after Calibrating the test waits for
        // NotCalibrated.
        CalibrateOn(Color.FromArgb(40, 40, 40));
        WaitFor(State.DeviceStateNotCalibrated);
    }

    [X64Fact]
    public void GetImage_and_GetColors_read_the_colours_in_front_of_the_device()
    {
        UsbBus.Plug();
        Start();
        WaitFor(State.DeviceStateFree);
        CalibrateOn(Color.White);
        WaitFor(State.DeviceStateCalibrated);
        var scene = new[] { Color.FromArgb(200, 60, 40), Color.FromArgb(40, 80, 190) };
        UsbBus.Scene = scene;
        Bitmap image = null;
        var colours = new ManualResetEvent(false);
        // Only the first bitmap is kept. Later frames, if any, do not replace it.
        drasator.ImageBitmapChanged += (s, e) => image = image ?? e.ImageBitmap;
        drasator.ColorsChanged += (s, e) => colours.Set();

        // Calibration brings white to 255 x 1.07, so colours read about 7% above the scene's.
        drasator.GetImage();
        Assert.True(SpinWait.SpinUntil(() => image != null, TimeSpan.FromSeconds(60)));
        // Pixel (56, 112) lies in the left half. The expected value is the first scene colour
        // raised by 7%: 200 x 1.07 = 214, 60 x 1.07 = 64, 40 x 1.07 = 43.
        var pixel = image.GetPixel(56, 112);
        Assert.Equal(new[] { 214.0, 64, 43 }, new double[] { pixel.R, pixel.G, pixel.B }, new Near(6));
        Assert.Equal(224 * 224 * 4, drasator.ImageBytesProfiled.Length);
        // ImageBytes holds four bytes per pixel, row by row, with red at offset 1. Pixel (56, 112)
        // is therefore byte (112 x 224 + 56) x 4 + 1 = 100577.
        Assert.Equal(pixel.R, drasator.ImageBytes[(112 * 224 + 56) * 4 + 1]);

        drasator.GetColors();
        Assert.True(colours.WaitOne(TimeSpan.FromSeconds(60)));
        Assert.Equal(2, drasator.Colors.Length);
        // The flat array holds 32 values for the 2 colours read.
        Assert.Equal(32, drasator.ColorsArray.Length);
        var icc = CxColorManager.Instance;
        foreach (var colour in scene)
        {
            // Each scene colour must match exactly one reading within 8 per channel of its
            // 7%-raised value. Single fails if none or both match.
            var expected = new CxRGBColor(colour.R * 1.07, colour.G * 1.07, colour.B * 1.07);
            var read = drasator.Colors.Single(c => Math.Abs(c.Red - expected.R) < 8 && Math.Abs(c.Green - expected.G) < 8
                                                   && Math.Abs(c.Blue - expected.B) < 8);
            // With sRGB profiles the profiled RGB must stay within 1 of the raw reading. Lab and
            // LCh are compared within 4, and CMYK within 5.
            Assert.Equal(new[] { read.Red, read.Green, read.Blue }, new[] { read.ProfiledRed, read.ProfiledGreen, read.ProfiledBlue }, new Near(1));
            var lab = icc.transformNanoRGBToICCProfiledLab(expected, 2);
            Assert.Equal(new[] { lab.L, lab.A, lab.B }, new[] { read.ProfiledL, read.ProfiledA, read.ProfiledB }, new Near(4));
            var lch = CxColorManager.transformSRGBColorToCIELCHColorOBS2D65(expected);
            Assert.Equal(new[] { lch.L, lch.C, lch.H }, new[] { read.ProfiledLCHL, read.ProfiledLCHC, read.ProfiledLCHH }, new Near(4));
            var cmyk = icc.transformNanoRGBToICCProfiledCMYK(expected, 2);
            Assert.Equal(new[] { cmyk.C, cmyk.M, cmyk.Y, cmyk.K }, new double[] { read.ProfiledC, read.ProfiledM, read.ProfiledY, read.ProfiledK }, new Near(5));
        }
    }

    [Fact]
    public void Streaming_the_push_button_unplugging_and_DisposeNano()
    {
        // Start runs before Plug here, so the driver sees the device arrive and reports
        // Connecting.
        Start();
        UsbBus.Plug();
        WaitFor(State.DeviceStateConnecting);
        WaitFor(State.DeviceStateFree);
        CalibrateOn(Color.White);
        WaitFor(State.DeviceStateCalibrated);
        UsbBus.Scene = new[] { Color.FromArgb(120, 120, 120) };
        var frames = 0;
        drasator.ImageBytesChanged += (s, e) => Interlocked.Increment(ref frames);

        drasator.StartStreaming();
        Assert.True(SpinWait.SpinUntil(() => frames >= 3, TimeSpan.FromSeconds(60)));
        // Byte 2 of the centre pixel (112, 112). Grey 120 raised by about 7% is 128, which lies
        // inside 122 to 135.
        Assert.InRange(drasator.ImageBytes[(112 * 224 + 112) * 4 + 2], 122, 135);
        drasator.StopStreaming();
        // The first pause lets frames already under way arrive. The frame count must then stay the
        // same through the second pause.
        Thread.Sleep(1500);
        var stopped = frames;
        Thread.Sleep(1500);
        Assert.Equal(stopped, frames);

        var pushed = new ManualResetEvent(false);
        drasator.PushButtonStatusChanged += (s, e) => pushed.Set();
        UsbBus.PressButton();
        Assert.True(pushed.WaitOne(TimeSpan.FromSeconds(10)));
        Assert.Equal(1, drasator.PushButtonStatus);

        UsbBus.Unplug();
        WaitFor(State.DeviceStateDisconnected);
        // After DisposeNano, plugging the device back in must not reconnect it: no Connecting may
        // follow Disconnected during the two-second wait.
        drasator.DisposeNano();
        UsbBus.Plug();
        Thread.Sleep(2000);
        lock (states) Assert.DoesNotContain(State.DeviceStateConnecting, states.Skip(seen));
    }
}
