/*
 * Checks the dispatcher's settings, state and lifecycle calls on a virtual station. The tests
 * cover dispensers made from a template, reading config and canister sets, units and settings,
 * enable masks written to a sequence dispenser, reminders, closing and reconnecting ports, USB
 * plugging, uploads of dispense data and errors, and dispense jobs cached across a restart.
 * Collect turns a dispatcher event into a BlockingCollection, and Take pulls the next item with a
 * 30-second limit, so a test waits for an event instead of polling. The MaintenanceJobsTests
 * helpers are reused for jobs, notices and logs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.JobManage;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.ColorExpert.MaintenanceLog;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class SettingsTests
    {
        internal static BlockingCollection<T> Collect<T>(Action<EventHandler<T>> subscribe)
        {
            BlockingCollection<T> events = new BlockingCollection<T>();
            // Events cannot be passed as values, so the caller supplies the += as a lambda. Every
            // raised argument is queued in order, and the handler stays attached.
            subscribe((s, e) => events.Add(e));
            return events;
        }

        internal static T Take<T>(BlockingCollection<T> events)
        {
            T e;
            // Waits up to 30 seconds and names the missing event type when nothing came.
            Assert.True(events.TryTake(out e, 30000), "no " + typeof(T).Name);
            return e;
        }

        [Fact]
        public void DispenserMadeFromATemplateStarts()
        {
            VirtualStation.Run(FromTemplate);
        }

        private static void FromTemplate()
        {
            VirtualStation station = new VirtualStation();
            // the sample dispenser serves as the template of model "Virtual"
            string template = Directory.CreateDirectory(Path.Combine(station.DataPath, "Driver", "DispenserTemplates", "Virtual")).FullName;
            foreach (string file in Directory.GetFiles(station.DispenserFolder)) File.Copy(file, Path.Combine(template, "Virtual" + Path.GetExtension(file)));
            // The template's pump types come from the copied files; here there is just P1-60.
            Assert.Equal(new[] { "P1-60" }, DispenserTemplate.Instance.GetPumpTypes("Virtual"));
            Assert.True(DispenserTemplate.Instance.CreateDispenser("D2", "Virtual", "", 6));
            // Creating D2 a second time is refused.
            Assert.False(DispenserTemplate.Instance.CreateDispenser("D2", "Virtual", "", 6));

            var inits = Collect<DriverInitDoneEventArgs>(h => station.Dispatch.DriverInitDone += h);
            // D2 is added to DispenserSet so that InitDispensers starts it along with D1, and two
            // init events are expected.
            DispensersConfig.Instance.DispenserSet.Add("D2");
            station.Dispatch.InitDispensers(true);
            var started = new[] { Take(inits), Take(inits) };
            Assert.All(started, e => Assert.True(e.IsSuccess, e.ErrorCode + " " + e.ErrorText));
            // Init events may arrive in either order, so the codes are sorted before comparing.
            Assert.Equal(new[] { "D1", "D2" }, started.Select(e => e.DispenserCode).OrderBy(c => c));
            // The 6 passed to CreateDispenser gives D2 canisters 1 to 6.
            Assert.Equal(Enumerable.Range(1, 6), station.Dispatch.GetCanisterSet("D2").Select(c => c.CanisterId));

            DispenseJob job = VirtualStation.DispenseJob("Y01", 2.5);
            job.DispenserCode = "D2";
            station.Dispatch.AddDispenseJob(job);
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.Dispense);
            Assert.Equal(2.5, job.SubJobs.Single().ColorIngredients.Single().DispensedAmount, 3);
            // D2's first canister starts at 1000 and loses the 2.5 dispensed: 997.5.
            Assert.Equal(997.5, station.Dispatch.GetCanisterSet("D2").First().CurrentAmount, 3);
        }

        [Fact]
        public void ConfigurationStateAndUnitsAreReadAndSaved()
        {
            VirtualStation.Run(ConfigAndState);
        }

        private static void ConfigAndState()
        {
            // Disabling the last canister keeps it out of GetCanisterSet below, which the test
            // expects to list three colorants.
            VirtualStation station = new VirtualStation(cca => cca.Root.Element("Canisters").Elements("Canister").Last().SetElementValue("Disabled", 1));
            // An empty code returns D1's config, D1 being the only dispenser here.
            var config = station.Dispatch.GetDriverConfig("");
            Assert.Equal(new object[] { "D1", DispenserType.SingleSequenceDispense, 16 }, new object[] { config.DispenserCode, config.DispenserType, config.PosCount });
            Assert.Equal(new[] { "Y01", "R01", "B01" }, station.Dispatch.GetCanisterSet("D1").Select(c => c.ComponentCode));
            // An unknown code gives null for the canister set and an empty machine number, not an
            // exception.
            Assert.Null(station.Dispatch.GetCanisterSet("D9"));
            Assert.Equal("180619A2000001", station.Dispatch.GetMachineNumber("D1"));
            Assert.Equal("", station.Dispatch.GetMachineNumber("D9"));

            // GetDriverSuckStats is false before any dispense and true after one; the second call
            // uses an empty code.
            Assert.False(station.Dispatch.GetDriverSuckStats("D1"));
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("Y01", 1.0));
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.Dispense);
            Assert.True(station.Dispatch.GetDriverSuckStats(""));

            var changed = Collect<CanisterSetChangedEventArgs>(h => station.Dispatch.CanisterSetChanged += h);
            // Per the file checked below, the second argument 0 saves the unit as MaintainUnit and
            // 1 as ColorantUnit. The first change raises CanisterSetChanged for D1.
            station.Dispatch.SetDriverUnit(new DriverUnit { UnitId = 2, UnitName = "g", UnitPrecision = 2, UnitRatio = 1.25, UnitType = 1 }, 0);
            Assert.Equal("D1", Take(changed).DispenserCode);
            station.Dispatch.SetDriverUnit(new DriverUnit { UnitId = 3, UnitName = "oz", UnitPrecision = 1, UnitRatio = 29.57, UnitType = 2 }, 1);
            // The units are read back from DispensersConfig.XML, so this checks what was saved and
            // not only what is held in memory.
            XElement saved = XDocument.Load(Path.Combine(station.DataPath, "Driver", "DispensersConfig.XML")).Root.Element("Dispensers");
            Assert.Equal(new[] { "g", "1.25", "oz", "29.57" }, new[] { "MaintainUnit", "ColorantUnit" }.SelectMany(u => new[] { (string)saved.Element(u).Element("UnitName"), (string)saved.Element(u).Element("UnitRatio") }));
        }

        [Fact]
        public void SetConfigValuesChangesEachKindOfSetting()
        {
            VirtualStation.Run(ConfigValues);
        }

        private static void ConfigValues()
        {
            // canister 3 is empty, canister 4 disabled and empty
            VirtualStation station = new VirtualStation(edit =>
            {
                // Canisters are taken by index in file order, so cans[2] and cans[3] are the third
                // and fourth canisters.
                var cans = edit.Root.Element("Canisters").Elements("Canister").ToList();
                cans[2].Element("ComponentCode").Remove();
                cans[3].Element("ComponentCode").Remove();
                cans[3].SetElementValue("Disabled", 1);
            });
            // Per the file checks at the end, the "Dispensers" group lands in
            // DispensersConfig.XML, "Calibrators" in CalibratorConfig.XML, and "CCA" in the
            // dispenser's .CCA.
            JobDispatchSet(station, "Dispensers", "MinDispenseAmount", "0.05");
            Assert.Equal(0.05, DispensersConfig.Instance.MinDispenseAmount);
            JobDispatchSet(station, "Calibrators", "ControlGrailRound", "1");
            Assert.Equal(1, CalibratorConfig.Instance.ControlGrailRound);
            // One CCA call writes keys in different sections: NoResponseTimeout under Dispenser
            // and PurgeAmount under Channels/BaseInfo.
            JobDispatchSet(station, "CCA", "NoResponseTimeout", "9", "PurgeAmount", "0.45");
            Assert.Equal(9, station.Dispatch.GetDriverConfig("D1").NoResponseTimeout);

            // R01 keeps its one canister and gets a new name; G01 takes the first free canister from 4 on,
            // which is enabled
            JobDispatchSet(station, "AddingColorsAutoUnique", "R01", "Rouge#C8102E#1.25", "G01", "Green#00FF00#1.1#4");
            // a colorant may get a second canister: R01 takes canister 3
            JobDispatchSet(station, "AddingColorsAuto", "R01", "Red#C8102E#1.25");
            // canister 4 is given to K01; canister 1 is taken and stays Y01 unless forced
            JobDispatchSet(station, "AddingColorsForced", "4", "K01#Black#000000#1.4");
            JobDispatchSet(station, "AddingColorsDesign", "1", "Z01#Zinc#AAAAAA#1.0");
            // With an empty colour field, Y01 keeps its RGB of FFD700 while its name and density
            // change.
            JobDispatchSet(station, "UpdateColorPastes", "Y01", "Jaune##1.21");

            var canisters = station.Dispatch.GetCanisterSet("D1");
            // R01 ends in canisters 2 and 3 named Red, because the later AddingColorsAuto call
            // replaced the name Rouge.
            Assert.Equal(new[] { "Y01:Jaune:FFD700:1.21", "R01:Red:C8102E:1.25", "R01:Red:C8102E:1.25", "K01:Black:000000:1.4" },
                canisters.Select(c => c.ComponentCode + ":" + c.ComponentName + ":" + c.ComponentRGB + ":" + c.ComponentDensity));
            var levels = station.SavedLevels();
            // The two canisters given colorants here read 0, against 1000 for the two filled from
            // the start.
            Assert.Equal(new[] { 1000.0, 1000, 0, 0 }, levels.Values);
            XDocument cca = XDocument.Load(station.CcaFile);
            Assert.Equal("9", (string)cca.Root.Element("Dispenser").Element("NoResponseTimeout"));
            Assert.Equal("0.45", (string)cca.Root.Element("Channels").Element("BaseInfo").Element("PurgeAmount"));
            Assert.Equal("0.05", (string)XDocument.Load(Path.Combine(station.DataPath, "Driver", "DispensersConfig.XML")).Descendants("MinDispenseAmount").Single());
            Assert.Equal("1", (string)XDocument.Load(Path.Combine(station.DataPath, "Driver", "CalibratorConfig.XML")).Descendants("ControlGrailRound").Single());
            // The component codes are written back to the .CCA in canister order.
            Assert.Equal(new[] { "Y01", "R01", "R01", "K01" }, cca.Root.Element("Canisters").Elements("Canister").Select(c => (string)c.Element("ComponentCode")));
        }

        [Fact]
        public void EnablingACanisterWritesTheEnableMaskToASequenceDispenser()
        {
            VirtualStation.Run(EnableMask);
        }

        private static void EnableMask()
        {
            VirtualStation station = new VirtualStation(MaintenanceJobsTests.Cca("Dispenser", "DispenserType", "DoubleSequenceDispense") + (cca => cca.Root.Element("Canisters").Elements("Canister").Last().SetElementValue("Disabled", 1)));
            // Forcing K01 into the disabled canister 4 is the only call before the
            // WriteDriverParam job is awaited next.
            JobDispatchSet(station, "AddingColorsForced", "4", "K01#Black#000000#1.4");
            var write = (DriverParamJob)MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.WriteDriverParam).DriverJob;
            // The written mask is read back with a ReadDriverParam job, whose SequenceParams must
            // then hold the same value.
            Assert.Equal("000F", write.SequenceParams.PosEnableInfos);
            var read = new DriverParamJob { DispenserCode = VirtualStation.Dispenser, JobType = JobType.ReadDriverParam };
            station.Dispatch.AddDriverParamJob(read);
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.ReadDriverParam);
            Assert.Equal("000F", read.SequenceParams.PosEnableInfos);
        }

        private static void JobDispatchSet(VirtualStation station, string configtype, params string[] keyAndValue)
        {
            var dict = new Dictionary<string, string>();
            // Keys and values alternate. A repeated key keeps its last value, and an odd count
            // throws when the missing value is read.
            for (int i = 0; i < keyAndValue.Length; i += 2) dict[keyAndValue[i]] = keyAndValue[i + 1];
            // configtype picks the settings group, such as Dispensers, Calibrators, CCA or one of
            // the colorant-assigning modes used above.
            station.Dispatch.SetConfigValues(dict, configtype);
        }

        [Fact]
        public void RemindersAskAndQueueTheirJobs()
        {
            VirtualStation.Run(Reminders);
        }

        private static void Reminders()
        {
            // maintenance is due, canister 2 is low and canister 3 is due for a smart purge
            VirtualStation station = new VirtualStation(MaintenanceJobsTests.Cca("Dispenser", "MaintenanceInterval", 1, "Purge", 1) + MaintenanceJobsTests.Cca("Channels/BaseInfo", "PurgeInterval", 0)
                + (cca => { foreach (XElement ch in cca.Root.Element("Channels").Elements("Channel").Where(c => (int)c.Element("CanisterId") != 3)) ch.SetElementValue("PurgeInterval", 1000); }));
            // Smart purge reminders are switched on in the Dispensers settings, apart from the
            // .CCA edits.
            station.Dispatch.SetConfigValues(new Dictionary<string, string> { { "SmartPurge", "1" } }, "Dispensers");
            // The level change is relative: −850 takes canister 2 from 1000 to 150, which the
            // reminder below reports as low.
            station.Dispatch.AddCanisterLevel("D1", new Dictionary<int, double> { { 2, -850 } });

            // One CheckReminds raises three prompts in this order, each released before the next
            // is taken: maintenance, low level naming R01 in canister 2, and smart purge.
            station.Dispatch.CheckReminds();
            Assert.Equal(DriverMessageKeys.NeedMaintenance, MaintenanceJobsTests.Notice(station).NoticeCode);
            station.Release();
            var low = MaintenanceJobsTests.Notice(station);
            Assert.Equal(DriverValidKeys.CurrentLevlEnough, low.NoticeCode);
            Assert.Contains("R01(2)", low.NoticeText);
            station.Release();
            Assert.Equal(DriverMessageKeys.NeedSmartPurge, MaintenanceJobsTests.Notice(station).NoticeCode);
            station.Release();
            // the refill goes first, by priority, and waits for the user
            Assert.Equal(new[] { 2 }, ((MaintenanceJob)MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.AddingColor).DriverJob).CanisterIds);
            Assert.Equal(NoticeType.AddColor, MaintenanceJobsTests.Notice(station).NoticeType);
            station.Release();
            // The smart purge for canister 3 is awaited only after the refill's prompt is
            // released.
            Assert.Equal(new[] { 3 }, ((MaintenanceJob)MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.SmartPurge).DriverJob).CanisterIds);
            // refilled, and the maintenance time was stamped: only the purge is left to remind of
            station.Dispatch.AddCanisterLevel("D1", new Dictionary<int, double> { { 2, 850 } });
            station.Dispatch.CheckReminds();
            Assert.Equal(DriverMessageKeys.NeedSmartPurge, MaintenanceJobsTests.Notice(station).NoticeCode);
            System.Threading.Thread.Sleep(200);
            // This prompt is answered through RelieveThread with 0 instead of station.Release, and
            // no SmartPurge job is awaited afterwards.
            station.Dispatch.RelieveThread("D1", 0);

            // NotifyMaintenance raises a CleanBrush prompt, which is released like the others.
            station.Dispatch.NotifyMaintenance("D1");
            var notice = MaintenanceJobsTests.Notice(station);
            Assert.Equal(DriverMessageKeys.CleanBrush, notice.NoticeCode);
            station.Release();
        }

        [Fact]
        public void PortsCloseReconnectReinitialiseAndShutDown()
        {
            VirtualStation.Run(Ports);
        }

        private static void Ports()
        {
            VirtualStation station = new VirtualStation();
            var inits = Collect<DriverInitDoneEventArgs>(h => station.Dispatch.DriverInitDone += h);
            station.Dispatch.InitDriver("D1");
            Assert.True(Take(inits).IsSuccess);
            // InitDriver reports through DriverInitDone for an unknown code too: D9 comes back
            // with DispenserInitError rather than an exception.
            station.Dispatch.InitDriver("D9");
            Assert.Equal(DriverExceptionKeys.DispenserInitError, Take(inits).ErrorCode);

            station.Dispatch.CloseDispenserPort("D1");
            station.Dispatch.AddMaintenanceJob(MaintenanceJobsTests.Job(JobType.StartAgitate));
            // With D1's port closed, the job ends with DispenserNotInit.
            Assert.Equal(DriverValidKeys.DispenserNotInit, station.NextJobDone().ErrorCode);
            // No dispenser is configured on COM3, so PlugUSB returns an empty string.
            Assert.Equal("", station.Dispatch.PlugUSB("COM3", true));
            // ConnectDispenser reopens D1 and raises a fresh init event, and jobs succeed again
            // after it.
            station.Dispatch.ConnectDispenser("D1");
            Assert.True(Take(inits).IsSuccess);
            MaintenanceJobsTests.Run(station, MaintenanceJobsTests.Job(JobType.StartAgitate));

            station.Dispatch.CloseDispenserPorts();
            station.Dispatch.ConnectDispensers();
            Assert.True(Take(inits).IsSuccess);
            MaintenanceJobsTests.Run(station, MaintenanceJobsTests.Job(JobType.StopAgitate));

            // no shutdown while a job waits: here behind a clean-nozzle prompt
            var shutdowns = Collect<DriverShutDownDoneEventArgs>(h => station.Dispatch.DriverShutDownDone += h);
            MaintenanceJobsTests.Run(station, MaintenanceJobsTests.Job(JobType.CleanNozzle, 1));
            station.Dispatch.AddMaintenanceJob(MaintenanceJobsTests.Job(JobType.StartAgitate));
            Thread.Sleep(300);
            station.Dispatch.ShutDownDispensers();
            // Shutdown is refused with DispenserBusy while the prompt holds D1 and StartAgitate
            // waits behind it.
            Assert.Equal(DriverExceptionKeys.DispenserBusy, Take(shutdowns).ErrorCode);
            station.Release();
            // Once released, the waiting StartAgitate finishes and shutdown succeeds; a second
            // shutdown also reports success.
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.StartAgitate);
            station.Dispatch.ShutDownDispensers();
            Assert.True(Take(shutdowns).IsSuccess);
            station.Dispatch.ShutDownDispensers();
            Assert.True(Take(shutdowns).IsSuccess);
        }

        [Fact]
        public void PlugUsbReconnectsTheSerialDispenserOnThatPort()
        {
            VirtualStation.Run(PlugUsb);
        }

        private static void PlugUsb()
        {
            // D2 is a serial dispenser on a port this machine lacks
            VirtualStation station = new VirtualStation(null, config => config.Root.Element("Dispensers").SetElementValue("MultiDispense", 1));
            // D2's files are copies of the sample dispenser's files renamed to D2, and its .CCA is
            // then pointed at a serial port.
            string d2 = Directory.CreateDirectory(Path.Combine(station.DataPath, "Driver", "Dispensers", "D2")).FullName;
            foreach (string file in Directory.GetFiles(station.DispenserFolder)) File.Copy(file, Path.Combine(d2, "D2" + Path.GetExtension(file)));
            XDocument cca = XDocument.Load(Path.Combine(d2, "D2.CCA"));
            // The edit returned by Cca is applied straight to the loaded document here, not
            // through VirtualStation.
            MaintenanceJobsTests.Cca("Dispenser", "DispenserCode", "D2", "Protocol", "SerialPort", "PortCode", "COM99")(cca);
            cca.Save(Path.Combine(d2, "D2.CCA"));
            var inits = Collect<DriverInitDoneEventArgs>(h => station.Dispatch.DriverInitDone += h);
            DispensersConfig.Instance.DispenserSet.Add("D2");
            station.Dispatch.InitDispensers(true);
            // With MultiDispense on, a single DriverInitDone reports success overall, and its
            // ErrorText begins with D2's entry.
            var both = Take(inits);
            Assert.True(both.IsSuccess);
            Assert.StartsWith("D2:", both.ErrorText);

            // PlugUSB returns the port name only for a port a dispenser is configured on, and
            // COM98 matches none.
            Assert.Equal("", station.Dispatch.PlugUSB("COM98", true));
            // Plugging COM99 in makes D2 try to connect again, which fails with ConnectPortFault
            // as the port is not there.
            Assert.Equal("COM99", station.Dispatch.PlugUSB("COM99", true));
            var replugged = Take(inits);
            Assert.Equal(new object[] { "D2", false, DriverMessageKeys.ConnectPortFault }, new object[] { replugged.DispenserCode, replugged.IsSuccess, replugged.ErrorCode });
            // Unplugging returns the port name as well, and D1 keeps working throughout.
            Assert.Equal("COM99", station.Dispatch.PlugUSB("COM99", false));
            MaintenanceJobsTests.Run(station, MaintenanceJobsTests.Job(JobType.StartAgitate));
        }

        [Fact]
        public void UploadsCarryDispensedAmountsAndStepMotorTimesAreLogged()
        {
            VirtualStation.Run(Uploads);
        }

        private static void Uploads()
        {
            // the double simultaneous machine reports its step-motor run counts after a dispense
            VirtualStation station = new VirtualStation(MaintenanceJobsTests.Cca("Dispenser", "DispenserType", "DoubleSimultDispense"), UploadOn);
            // UploadOn, passed as the config edit, turns on UploadDriverData.
            var uploads = Collect<UploadDriverParamsEventArgs>(h => station.Dispatch.UploadDriverParams += h);
            var logs = MaintenanceJobsTests.Logs();
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("Y01", 1.5, "R01", 2));
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.Dispense);
            // The two uploads are keyed by ParamsType, so their order does not matter: 0 carries
            // the dispensed ingredients and 1 the step-motor run counts.
            var sent = new[] { Take(uploads), Take(uploads) }.ToDictionary(u => u.ParamsType);
            Assert.Equal(new[] { "Y01:1.5", "R01:2" }, sent[0].IngredientSet.Select(i => i.ComponentCode + ":" + i.DispensedAmount));
            Assert.Equal(new[] { "1:2", "2:4" }, sent[1].StepMotorDict.Select(kv => kv.Key + ":" + kv.Value));
            Assert.Equal("D1", sent[1].DispenserCode);
            // The step-motor log is polled up to 50 times at 100 ms each, about 5 seconds, until
            // both rows appear.
            for (int i = 0; i < 50 && logs.GetStepMotorTimesLogs("D1").Count < 2; i++) Thread.Sleep(100);
            Assert.Equal(new[] { "1:2", "2:4" }, logs.GetStepMotorTimesLogs("D1").Select(l => l.StepMotorId + ":" + l.RunTimes).OrderBy(l => l));
        }

        internal static void UploadOn(XDocument config)
        {
            config.Root.Element("Dispensers").SetElementValue("UploadDriverData", 1);
        }

        [Fact]
        public void CachedDispenseJobsAreOfferedAgainAfterARestart()
        {
            VirtualStation.Run(CachedJobs);
        }

        private static void CachedJobs()
        {
            VirtualStation station = new VirtualStation(null, config => config.Root.Element("Dispensers").SetElementValue("CacheDispenseJob", 1));
            // the dispenser is held by a clean-nozzle prompt, so the dispense job waits in the cache
            LogEntry cache = new LogEntry(Configuration.DriverConfigPath);
            MaintenanceJobsTests.Run(station, MaintenanceJobsTests.Job(JobType.CleanNozzle, 1));
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("Y01", 1.5));
            for (int i = 0; i < 50 && cache.GetCacheJobCount() == 0; i++) Thread.Sleep(100);
            Assert.Equal(1, cache.GetCacheJobCount());
            station.Dispatch.CloseDispenserPorts();

            // the program starts again on the same data and is asked whether to go on with the job
            JobDispatch restarted = VirtualStation.Start(station.DataPath);
            var inits = Collect<DriverInitDoneEventArgs>(h => restarted.DriverInitDone += h);
            var notices = Collect<DriverInformationEventArgs>(h => restarted.DriverInformation += h);
            var done = Collect<DriverJobDoneEventArgs>(h => restarted.DriverJobDone += h);
            restarted.InitDispensers(true);
            Assert.True(Take(inits).IsSuccess);
            restarted.CheckReminds();
            var offer = Take(notices);
            Assert.Equal(DriverMessageKeys.CheckHasCacheJob, offer.NoticeCode);
            Assert.Contains("1", offer.NoticeText);
            Thread.Sleep(200);
            // Answering 1 through RelieveThread takes up the cached job, whose DriverJobDone is
            // awaited next.
            restarted.RelieveThread("D1", 1);
            var job = (DispenseJob)MaintenanceJobsTests.Succeeded(Take(done), JobType.Dispense).DriverJob;
            // The 1.5 of Y01 may sit in SubJobs or in CacheSubJobs, so both are searched and
            // exactly one ingredient is expected.
            Assert.Equal(1.5, job.SubJobs.Concat(job.CacheSubJobs).SelectMany(s => s.ColorIngredients).Single().DispensedAmount, 3);
            // 1000 − 1.5 = 998.5 once the cached job has run.
            Assert.Equal(998.5, station.SavedLevels()[1], 3);
            // The cache must empty once the job is done, again polled for up to 5 seconds.
            for (int i = 0; i < 50 && cache.GetCacheJobCount() > 0; i++) Thread.Sleep(100);
            Assert.Equal(0, cache.GetCacheJobCount());
            // the first run's prompt is abandoned: its dispenser stays taken and dispenses nothing
            station.Dispatch.RelieveThread("D1", -1);
        }
    }

    /// <summary>
    /// Error uploads are tested in a class of their own, run through RunApart instead of Run.
    /// </summary>
    public class UploadDriverErrorTests
    {
        [Fact]
        public void DispenserErrorsAreUploadedWhenUploadingIsOn()
        {
            VirtualStation.RunApart(ErrorUpload);
        }

        private static void ErrorUpload()
        {
            VirtualStation station = new VirtualStation();
            var uploads = SettingsTests.Collect<UploadDriverErrorEventArgs>(h => station.Dispatch.UploadDriverError += h);
            VirtualStation.InjectError("EGT05");
            // The injected error arrives as notice E05, and with UploadDriverData off nothing is
            // uploaded.
            Assert.Equal("E05", MaintenanceJobsTests.Notice(station).NoticeCode);
            Assert.Equal(0, uploads.Count);

            // Turning UploadDriverData on through SetConfigValues is enough for the next error to
            // be uploaded.
            station.Dispatch.SetConfigValues(new Dictionary<string, string> { { "UploadDriverData", "1" } }, "Dispensers");
            VirtualStation.InjectError("EGT07");
            var upload = SettingsTests.Take(uploads);
            // The upload carries D1's machine number and TaskType.NoTask, since no job was running
            // when the error came.
            Assert.Equal(new object[] { "D1", "180619A2000001", "E07", TaskType.NoTask }, new object[] { upload.DispenserCode, upload.MachineNumber, upload.ErrorCode, upload.DriverTaskType });
            // The upload's message must equal the text of the notice raised for the same error,
            // which is taken after the upload.
            Assert.Equal(MaintenanceJobsTests.Notice(station).NoticeText, upload.ErrorMessage);
        }
    }
}
