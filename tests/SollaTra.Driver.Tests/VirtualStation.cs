using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using SollaTra.ColorExpert.Driver.JobManage;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.Driver.Dispensers;
using Xunit;

namespace SollaTra.Driver.Tests
{
    /// <summary>
    /// A copy of the shipped user-data sample (001_SollaTra/UserData, dispenser D1 on a virtual
    /// port) driven through JobDispatch. The driver's settings are process-wide singletons, so
    /// each test runs its station in an application domain of its own (Run).
    /// </summary>
    internal class VirtualStation
    {
        public const string Dispenser = "D1";
        public readonly string DataPath = CommonPartsTests.NewFolder();
        public readonly JobDispatch Dispatch;
        public readonly BlockingCollection<DriverJobDoneEventArgs> JobsDone = new BlockingCollection<DriverJobDoneEventArgs>();
        /// <summary>The stations of this domain, closed when its step ends.</summary>
        private static readonly List<VirtualStation> Started = new List<VirtualStation>();
        public readonly BlockingCollection<DriverInformationEventArgs> Notices = new BlockingCollection<DriverInformationEventArgs>();

        /// <summary>
        /// Copies the sample, lets the test edit the dispenser's .CCA, the station's
        /// DispensersConfig.XML and other files of the copy (in prepare), creates JobDispatch on
        /// the copy (in the given language, if any) and initialises the dispensers.
        /// </summary>
        public VirtualStation(Action<XDocument> editCca = null, Action<XDocument> editConfig = null, Action<VirtualStation> prepare = null, string language = null)
        {
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserData"), DataPath);
            Edit(CcaFile, editCca);
            Edit(Path.Combine(DataPath, "Driver", "DispensersConfig.XML"), editConfig);
            if (prepare != null) prepare(this);
            Dispatch = Start(DataPath, language);
            Started.Add(this);
            Dispatch.DriverJobDone += (s, e) => JobsDone.Add(e);
            Dispatch.DriverInformation += (s, e) => Notices.Add(e);
            BlockingCollection<DriverInitDoneEventArgs> init = new BlockingCollection<DriverInitDoneEventArgs>();
            Dispatch.DriverInitDone += (s, e) => init.Add(e);
            Dispatch.InitDispensers(true);
            DriverInitDoneEventArgs initdone;
            Assert.True(init.TryTake(out initdone, 30000), "no DriverInitDone");
            Assert.True(initdone.IsSuccess, initdone.ErrorCode + " " + initdone.ErrorText);
        }

        /// <summary>Creates JobDispatch as DispenserSDK does: only once the licence check has passed.</summary>
        public static JobDispatch Start(string datapath, string language = null)
        {
            Assert.Equal(RegResult.RegSuccess, LimitManager.Instance.CheckSDKLimit());
            return language == null ? new JobDispatch(datapath, "") : new JobDispatch(datapath, language, "");
        }

        public string DispenserFolder { get { return Path.Combine(DataPath, "Driver", "Dispensers", Dispenser); } }

        public string CcaFile { get { return Path.Combine(DispenserFolder, Dispenser + ".CCA"); } }

        /// <summary>Loads an XML file of the copy (path under the data folder), edits and saves it.</summary>
        public void EditXml(string file, Action<XDocument> edit)
        {
            Edit(Path.Combine(DataPath, file), edit);
        }

        /// <summary>The next DriverJobDone, within the timeout.</summary>
        public DriverJobDoneEventArgs NextJobDone(int timeout = 60000)
        {
            DriverJobDoneEventArgs done;
            Assert.True(JobsDone.TryTake(out done, timeout), "no DriverJobDone");
            return done;
        }

        /// <summary>Answers the prompt a refused or failed job waits on, so the dispenser is free again.</summary>
        public void Release()
        {
            Thread.Sleep(200);
            Dispatch.RelieveThread(Dispenser, 1);
        }

        /// <summary>A dispense job of one sub-job with the given colorant amounts.</summary>
        public static DispenseJob DispenseJob(params object[] codeAndAmount)
        {
            List<ColorIngredient> ingredients = new List<ColorIngredient>();
            for (int i = 0; i < codeAndAmount.Length; i += 2)
            {
                ingredients.Add(new ColorIngredient { ComponentCode = (string)codeAndAmount[i], PreferredAmount = Convert.ToDouble(codeAndAmount[i + 1]) });
            }
            return new DispenseJob
            {
                JobType = JobType.Dispense,
                DispenserCode = Dispenser,
                SubJobs = new List<SubDispenseJob> { new SubDispenseJob { IsFirstSubJob = true, IsLastSubJob = true, ColorIngredients = ingredients } }
            };
        }

        /// <summary>The canister levels (CurrentAmount by canister id) in the saved .LEV file.</summary>
        public Dictionary<int, double> SavedLevels()
        {
            Dictionary<int, double> levels = new Dictionary<int, double>();
            foreach (XElement canister in XDocument.Load(Path.Combine(DispenserFolder, Dispenser + ".LEV")).Descendants("Canister"))
            {
                levels[(int)canister.Element("CanisterId")] = (double)canister.Element("CurrentAmount");
            }
            return levels;
        }

        /// <summary>Runs a test step in an application domain of its own, based like a program's.</summary>
        public static void Run(CrossAppDomainDelegate step)
        {
            CommonPartsTests.RunInProgramDomain(new Step { Body = step }.Run);
        }

        /// <summary>Passes a failure back as a plain exception: xunit's own can't leave the domain.</summary>
        [Serializable]
        private class Step
        {
            public CrossAppDomainDelegate Body;

            public void Run()
            {
                try { Body(); }
                catch (Exception e) { throw new Exception(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }
                finally
                {
                    // the virtual dispensers' threads end with their ports
                    foreach (VirtualStation station in Started) station.Dispatch.CloseDispenserPorts();
                }
            }
        }

        private static void Edit(string file, Action<XDocument> edit)
        {
            if (edit == null) return;
            XDocument xml = XDocument.Load(file);
            edit(xml);
            xml.Save(file);
        }

        /// <summary>
        /// A fresh copy of the sample, its .CCA edited by the test, for a station started another
        /// way (DispenserSDK).
        /// </summary>
        public static string CopySample(Action<XDocument> editCca = null)
        {
            string path = CommonPartsTests.NewFolder();
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserData"), path);
            Edit(Path.Combine(path, "Driver", "Dispensers", Dispenser, Dispenser + ".CCA"), editCca);
            return path;
        }

        /// <summary>
        /// Runs a test step like Run, in a domain based on a copy of the test folder: a fault
        /// injected beside the program (scmerror.err, read by the virtual dispensers) reaches only
        /// this step's dispensers.
        /// </summary>
        public static void RunApart(CrossAppDomainDelegate step)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string appbase = CommonPartsTests.NewFolder();
            foreach (string file in Directory.GetFiles(bin)) File.Copy(file, Path.Combine(appbase, Path.GetFileName(file)));
            Copy(Path.Combine(bin, "UserData"), Path.Combine(appbase, "UserData"));
            CommonPartsTests.RunInProgramDomain(new Step { Body = step }.Run, appbase);
        }

        /// <summary>Injects an error reply (such as "EVA13") into the running virtual dispensers.</summary>
        public static void InjectError(string reply)
        {
            // written whole, then moved in place: the dispensers drop a file they find still empty
            string file = AppDomain.CurrentDomain.BaseDirectory + "scmerror.err";
            File.WriteAllText(file + ".tmp", reply);
            File.Move(file + ".tmp", file);
        }

        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(source)) Copy(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }
}
