/*
 * Drives the scale driver against a simulated Scale device. ScaleSteps runs open, weigh, tare,
 * zero and close through ScaleManage, for each supported scale kind and power setting. The
 * device's port name and settings are saved in a CalibratorConfig.XML inside the folder set as
 * Configuration.AppUserDataPath. WeighOnTargetThenShort gives a weighing dispenser the same kind
 * of file and has the Scale add the dispensed grams whenever it is tared, once on target and once
 * short of it. ScaleConfig and CalibratorData build and save those settings.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Devices;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.ColorExpert.Driver.ScaleDriver;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class ScaleTests
    {
        [Theory]
        [InlineData("Mettler_Toledo", 0)]
        [InlineData("Mettler_Toledo", 1)]
        [InlineData("Sartorius", 0)]
        [InlineData("Kern_Scale", 0)]
        [InlineData("And_Scale", 0)]
        [InlineData("Setra_Scale", 0)]
        [InlineData("Denver_Scale", 0)]
        [InlineData("Radwag_Scale", 0)]
        [InlineData("T_Scale", 0)]
        [InlineData("Manual", 0)]
        public void EachKindOpensWeighsTaresZeroesAndCloses(string kind, int enablepower)
        {
            // The steps live in a ScaleSteps object, so each theory's kind and power setting
            // travel with the delegate handed to VirtualStation.Run.
            VirtualStation.Run(new ScaleSteps { Kind = kind, EnablePower = enablepower }.Run);
        }

        [Serializable]
        private class ScaleSteps
        {
            public string Kind;
            public int EnablePower;

            public void Run()
            {
                XElement config = ScaleConfig(Kind, Kind);
                config.Add(new XElement("EnablePower", EnablePower));
                // The cup's weight is what a tare at open takes away.
                const double cup = 52.5;
                using (Scale scale = new Scale(config, cup))
                {
                    // tares is true only for the kinds whose open goes through a tare: not manual
                    // and not power-switched.
                    bool manual = Kind == "Manual", tares = !manual && EnablePower == 0;
                    // The pty name must be in the config before CalibratorData saves it on the
                    // next line, or the saved file would have no PortName.
                    if (!manual) config.Add(new XElement("PortName", scale.OpenPty()));
                    Configuration.AppUserDataPath = CalibratorData(config);
                    ScaleManage manage = new ScaleManage(Kind);
                    // most kinds don't answer a tare: the load is put on once the scale has taken it
                    SemaphoreSlim tared = new SemaphoreSlim(0);
                    scale.Tared += (s, e) => tared.Release();
                    // open tares the cup, or switches the scale on where the driver switches its power
                    Assert.True(manage.OpenScale(true));
                    Assert.True(scale.PoweredOn);
                    // Wait(2000) must see the tare. Wait(0) only checks that no tare has arrived,
                    // so for the other cases the expected result is false.
                    Assert.True(tared.Wait(tares ? 2000 : 0) == tares);
                    scale.Load = cup + 12.345;
                    // After a tare at open, 52.5 + 12.345 weighs 12.345; without one, the full
                    // 64.845 comes back.
                    Assert.Equal(tares ? 12.345 : cup + 12.345, manage.GetWeight(), 3);
                    Assert.True(manage.ThrowTare());
                    // Every kind except Manual sends a tare here, whatever its power setting.
                    Assert.True(tared.Wait(manual ? 0 : 2000) == !manual);
                    scale.Load += 5;
                    // Tared at 64.845 and then given 5 more, the scale reads 5. A manual scale
                    // keeps reporting the whole 52.5 + 17.345 = 69.845, unchanged by tare or zero.
                    Assert.Equal(manual ? cup + 17.345 : 5, manage.GetWeight(), 3);
                    Assert.True(manage.ClearZero());
                    Assert.Equal(manual ? cup + 17.345 : 0, manage.GetWeight(), 3);
                    if (Kind == "Radwag_Scale")
                    {
                        // a sample taken off after the zero weighs negative
                        scale.Load -= 2;
                        Assert.Equal(-2, manage.GetWeight(), 3);
                    }
                    Assert.True(manage.CloseScale());
                    // Closing leaves the scale on when EnablePower is 0 and switches it off when
                    // the driver controls its power.
                    Assert.Equal(EnablePower == 0, scale.PoweredOn);
                }
            }
        }

        [Fact]
        public void WeighingDispenseCompletesOnTargetAndStopsShort()
        {
            VirtualStation.Run(WeighOnTargetThenShort);
        }

        private static void WeighOnTargetThenShort()
        {
            // The name "Bench" is the one the .CCA below puts in ScaleName.
            XElement config = ScaleConfig("Mettler_Toledo", "Bench");
            using (Scale scale = new Scale(config, 80))
            {
                string port = scale.OpenPty();
                // The calibrator file is written into the station's own DataPath in the prepare
                // callback, alongside the .CCA edits that turn weighing on and point ScalePort at
                // the pty.
                VirtualStation station = new VirtualStation(cca =>
                {
                    cca.Root.Element("Dispenser").SetElementValue("DispenserType", "DoubleCarDispense");
                    cca.Root.Add(new XElement("ElectronScale", new XElement("WeighingEnable", 1), new XElement("ScaleName", "Bench"), new XElement("ScalePort", port)));
                }, prepare: s => CalibratorData(config, s.DataPath));
                // the colorant lands on the pan after the job's tare: 10 ml of R01 (density 1.25) weigh 12.5 g
                double grams = 12.5;
                // The handler reads grams each time a tare fires, so changing grams below changes
                // what the second job puts on the pan.
                scale.Tared += (s, e) => scale.Load += grams;
                DispenseJob job = VirtualStation.DispenseJob("R01", 10);
                station.Dispatch.AddDispenseJob(job);
                DriverJobDoneEventArgs done = station.NextJobDone();
                Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
                ColorIngredient red = job.SubJobs[0].ColorIngredients[0];
                Assert.Equal(12.5, red.ActualWeighing, 3);
                // 12.5 g at density 1.25 is the full 10 that was asked for.
                Assert.Equal(10, red.DispensedAmount, 3);

                // 11 g at density 1.25 is 8.8 ml, short of the 10 asked for.
                grams = 11;
                job = VirtualStation.DispenseJob("R01", 10);
                station.Dispatch.AddDispenseJob(job);
                DriverInformationEventArgs notice;
                // Prompts other than the error are skipped until the ErrorMsg notice comes, and
                // each wait is bounded at 30 seconds.
                do Assert.True(station.Notices.TryTake(out notice, 30000), "no error notice"); while (notice.NoticeType != NoticeType.ErrorMsg);
                Assert.Equal(DriverExceptionKeys.BeyondTolerance, notice.NoticeCode);
                Assert.Equal(11, job.SubJobs[0].ColorIngredients[0].ActualWeighing, 3);
                // The short dispense leaves the station held on its error prompt, and Release lets
                // it go.
                station.Release();
            }
        }

        /// <summary>A scale's settings in CalibratorConfig.XML; the custom scale with commands and framing of its own.</summary>
        internal static XElement ScaleConfig(string kind, string name)
        {
            XElement scale = new XElement("Scale", new XElement("ScaleType", kind), new XElement("ScaleName", name),
                new XElement("ReadTimeout", 2000), new XElement("WriteTimeout", 1000));
            // Only T_Scale gets its own command strings and reply framing; every other kind gets
            // just type, name and timeouts.
            if (kind == "T_Scale")
            {
                scale.Add(new XElement("GetWeighCmd", "READ"), new XElement("ThrowTareCmd", "TARE"), new XElement("ClearZeroCmd", "ZERO"),
                    new XElement("CustomScale", new XElement("CmdHexNewLine", "0D"), new XElement("SendCmdHasHead", 1), new XElement("SendCmdHexHead", "02"),
                        new XElement("WeighResultHead", "WT"), new XElement("HasWeighState", 1), new XElement("WeighStateHead", "OK"),
                        new XElement("HasTareResult", 1), new XElement("TareResultHead", "TA;TR"), new XElement("HasTareWeigh", 1)));
            }
            return scale;
        }

        /// <summary>A user-data folder whose Driver/CalibratorConfig.XML holds the scale.</summary>
        internal static string CalibratorData(XElement scale, string folder = null)
        {
            // A null folder gets a fresh one from CommonPartsTests.NewFolder, while a given
            // folder, such as a station's DataPath, is written into.
            folder = folder ?? CommonPartsTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "Driver"));
            // The saved file holds the calibrator settings and exactly this one scale, and it
            // overwrites any CalibratorConfig.XML already in that folder.
            new XElement("CalibratorConfig", new XElement("Calibrator", new XElement("ReadDegree", 3), new XElement("DelayTime", 20)),
                new XElement("Scales", scale)).Save(Path.Combine(folder, "Driver", "CalibratorConfig.XML"));
            return folder;
        }
    }
}
