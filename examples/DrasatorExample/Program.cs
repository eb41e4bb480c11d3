// The host's part with Drasator: create it with a resource folder, wait for the device, calibrate
// on a white tile, read the colours of each sample and print them, dispose.
// The device here is the simulated one of the CyUSB stand-in (stubs/CyUSB): plugging it in and
// placing the tile and the sample in front of it go through the stand-in's UsbBus.
// Usage: DrasatorExample.exe R,G,B [R,G,B ...]   (the samples' colours, 0-255)
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CyUSB;
using Drasator;

static class Program
{
    static int Main(string[] args)
    {
        var sample = args.Select(a => a.Split(',').Select(int.Parse).ToArray())
            .Select(c => Color.FromArgb(c[0], c[1], c[2])).ToArray();
        if (sample.Length == 0)
        {
            Console.WriteLine("Usage: DrasatorExample.exe R,G,B [R,G,B ...]");
            return 1;
        }

        UsbBus.Plug(); // stand-in: the simulated device is plugged in

        var state = CxDefinitions.DeviceState.DeviceStateDisconnected;
        var stateChanged = new AutoResetEvent(false);
        var colorsRead = new AutoResetEvent(false);
        var drasator = new Drasator.Drasator(false, "./", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"));
        drasator.NanoStateChanged += (s, e) => { state = (CxDefinitions.DeviceState) e.NanoState; stateChanged.Set(); };
        drasator.ColorsChanged += (s, e) => colorsRead.Set();

        if (!WaitFor(() => state == CxDefinitions.DeviceState.DeviceStateFree, stateChanged))
            return Fail("no device");
        Console.WriteLine("Device " + drasator.GetModelInfo() + " " + drasator.GetSerialNumber());

        // Stand-in: a white tile in front of the device. The calibration brings white to 255 x 1.07,
        // so colours read about 7% above the placed ones.
        UsbBus.Scene = new[] { Color.White };
        drasator.CalibrateNano();
        if (!WaitFor(() => state == CxDefinitions.DeviceState.DeviceStateCalibrated
                           || state == CxDefinitions.DeviceState.DeviceStateNotCalibrated, stateChanged)
            || state != CxDefinitions.DeviceState.DeviceStateCalibrated)
            return Fail("calibration failed");

        foreach (var colour in sample)
        {
            UsbBus.Scene = new[] { colour }; // stand-in: the sample in front of the device
            drasator.GetColors();
            if (!colorsRead.WaitOne(TimeSpan.FromSeconds(60)))
                return Fail("no colours");
            Console.WriteLine("Sample {0},{1},{2}:", colour.R, colour.G, colour.B);
            foreach (var c in drasator.Colors)
                Console.WriteLine("  RGB {0:0} {1:0} {2:0}  Lab {3:0.0} {4:0.0} {5:0.0}  CMYK {6} {7} {8} {9}",
                    c.Red, c.Green, c.Blue, c.ProfiledL, c.ProfiledA, c.ProfiledB,
                    c.ProfiledC, c.ProfiledM, c.ProfiledY, c.ProfiledK);
        }

        drasator.DisposeNano();
        return 0;
    }

    static bool WaitFor(Func<bool> condition, WaitHandle changed)
    {
        var until = DateTime.UtcNow.AddSeconds(60);
        while (!condition())
            if (DateTime.UtcNow > until || !changed.WaitOne(until - DateTime.UtcNow)) return condition();
        return true;
    }

    static int Fail(string why)
    {
        Console.WriteLine(why);
        return 2;
    }
}
