using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using SollaTra.ColorExpert.Driver.JobManage;
using SollaTra.ColorExpert.Driver.Model;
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
        public readonly BlockingCollection<DriverInformationEventArgs> Notices = new BlockingCollection<DriverInformationEventArgs>();

        /// <summary>
        /// Copies the sample, lets the test edit the dispenser's .CCA (and add to the data folder),
        /// creates JobDispatch on the copy and initialises the dispensers.
        /// </summary>
        public VirtualStation(Action<XDocument> editCca = null, Action<string> addData = null)
        {
            Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UserData"), DataPath);
            if (addData != null) addData(DataPath);
            if (editCca != null)
            {
                XDocument cca = XDocument.Load(CcaFile);
                editCca(cca);
                cca.Save(CcaFile);
            }
            Dispatch = new JobDispatch(DataPath, "");
            Dispatch.DriverJobDone += (s, e) => JobsDone.Add(e);
            Dispatch.DriverInformation += (s, e) => Notices.Add(e);
            BlockingCollection<DriverInitDoneEventArgs> init = new BlockingCollection<DriverInitDoneEventArgs>();
            Dispatch.DriverInitDone += (s, e) => init.Add(e);
            Dispatch.InitDispensers(true);
            DriverInitDoneEventArgs initdone;
            Assert.True(init.TryTake(out initdone, 30000), "no DriverInitDone");
            Assert.True(initdone.IsSuccess, initdone.ErrorCode + " " + initdone.ErrorText);
        }

        public string DispenserFolder { get { return Path.Combine(DataPath, "Driver", "Dispensers", Dispenser); } }

        public string CcaFile { get { return Path.Combine(DispenserFolder, Dispenser + ".CCA"); } }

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
            CommonPartsTests.RunInProgramDomain(step);
        }

        private static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(source)) Copy(dir, Path.Combine(target, Path.GetFileName(dir)));
        }
    }
}
