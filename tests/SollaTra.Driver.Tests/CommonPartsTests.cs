/*
 * Tests the shared infrastructure: the logger with and without LogConfig.xml, a language pack
 * built in code and then loaded for translation, the maintenance log's store, sums and upload
 * batches, the trial licence, and culture-fixed conversions. Settings that a process reads from
 * its application folder are tested in new application domains. Each such domain is based on a
 * temporary folder or on the driver's folder, and DomainLock serialises their creation.
 * WaitForText polls because the tests expect log text may reach the file only after Write returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SollaTra.ColorExpert.MaintenanceLog;
using SollaTra.Common.Language;
using SollaTra.Common.Language.Business;
using SollaTra.Common.Language.Model;
using SollaTra.Common.Log;
using SollaTra.Common.Utility;
using SollaTra.Driver.Dispensers;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class CommonPartsTests
    {
        /// <summary>mono's first concurrent CreateDomain calls race (a NullReferenceException in AppDomain.DefaultDomain).</summary>
        private static readonly object DomainLock = new object();

        internal static string NewFolder()
        {
            // The N format gives 32 hex digits with no hyphens, so each name is unique and
            // contains no separators.
            string dir = Path.Combine(Path.GetTempPath(), "sollatra-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static string WaitForText(string file, string text)
        {
            // File.Exists does not map a drive path under MONO_IOMAP; reading does
            string content = null;
            // Up to 100 tries 50 ms apart, about five seconds in all. It returns the last text
            // read, which may be null or lack the text, and the caller's assertions then fail.
            for (int i = 0; i < 100 && (content == null || !content.Contains(text)); i++)
            {
                Thread.Sleep(50);
                // File-not-found and directory-not-found errors derive from IOException, so a file
                // not yet created is retried like one that is still locked.
                try { content = File.ReadAllText(file); } catch (IOException) { }
            }
            return content;
        }

        [Fact]
        public void LoggerWritesWithDefaultsAndWithLogConfig()
        {
            // defaults: a FILE listener in C:\Log named by the date; only Error and System pass
            string mark = Guid.NewGuid().ToString("N");
            Logger.Write("debug " + mark, CategoryLog.Debug);
            Logger.Write("error " + mark, CategoryLog.Error);
            // The default file is named by today's date as yyyyMMdd.
            string content = WaitForText(@"C:\Log\" + DateTime.Now.ToString("yyyyMMdd") + ".log", "error " + mark);
            Assert.Contains("LogLevel:Error", content);
            // The Error line carries its level, and the Debug line must be absent because only
            // Error and System pass by default.
            Assert.DoesNotContain("debug " + mark, content);

            // LogConfig.xml beside the application: its path, file name format and levels
            string appbase = NewFolder();
            string logdir = Path.Combine(appbase, "logs");
            // The new domain loads assemblies from its own base, so the driver and this test
            // assembly must be there for the callback to run.
            foreach (string dll in new[] { "SollaTra.Driver.dll", "SollaTra.Driver.Tests.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(appbase, dll));
            }
            // The relative Path puts logs under the domain's base. The quoted 'app' format yields
            // app.log, and only Info is enabled.
            new XElement("LogConfig",
                new XElement("Listener", new XAttribute("Name", "FILE"), new XElement("Path", "logs"), new XElement("Format", "'app'")),
                new XElement("LogLevels", new XElement("Level", "Info"))).Save(Path.Combine(appbase, "LogConfig.xml"));
            AppDomain domain;
            lock (DomainLock) domain = AppDomain.CreateDomain("log", null, new AppDomainSetup { ApplicationBase = appbase });
            // The static callback cannot capture locals across domains, so the mark goes in with
            // SetData and is read back with GetData.
            domain.SetData("mark", mark);
            domain.DoCallBack(WriteInfoInDomain);
            content = WaitForText(Path.Combine(logdir, "app.log"), "info " + mark);
            Assert.Contains("LogLevel:Info", content);
            // The model name set inside the domain must appear in the line written there.
            Assert.Contains("ModelName:Tests", content);
        }

        private static void WriteInfoInDomain()
        {
            Logger.ModelName = "Tests";
            Logger.Write("info " + AppDomain.CurrentDomain.GetData("mark"), CategoryLog.Info);
            // Gives the write a second to reach the file before the callback returns.
            Thread.Sleep(1000);
        }

        [Fact]
        public void LanguagePackMadeByTheCodeIsLoadedAndTranslates()
        {
            string datapath = NewFolder();
            Directory.CreateDirectory(Path.Combine(datapath, "Language"));
            // The pack is built through LanguageProject, edited through LanguageValue, and saved
            // as Language/fr-FR.xml under the data path. LanguageTranslate then finds it by
            // culture name.
            LanguageProject project = new LanguageProject(LanguageExtensions.CreateLanguage("fr-FR", "Arial"));
            project.CreateModule("Driver");
            project.CreateDictKey("Driver", new LanguageValueModel { Key = "E001", Value = "Bidon vide" });
            project.CreateElement(new LanguageDict { ModuleName = "Driver", DictName = "MainForm", Title = "Principal" });
            project.CreateDictKey("Driver", "MainForm", new LanguageValueModel { Key = "btnOk", Value = "Valider", FontSize = 9 });
            LanguageValue value = new LanguageValue(project.XDocumentCurrent);
            LanguageDict info = value.GetInformationDictsByModule("Driver");
            info.DictionaryList["E001"].Value = "Bidon vide !";
            value.UpdateLanguageDict(info);
            // The font size given for btnOk is stored as an attribute on the single control
            // element.
            Assert.Equal("9", value.XDocumentCurrent.Descendants(LanguageUtility.LangControl).Single().Attribute(LanguageUtility.FontSize).Value);
            value.XDocumentCurrent.Save(Path.Combine(datapath, "Language", "fr-FR.xml"));

            LanguageTranslate translate = LanguageTranslate.Instance(datapath);
            int changed = 0;
            LanguageChangedEventHandler handler = delegate (EventArgs e) { changed++; };
            translate.OnLanguageChangedEvent += handler;
            // The handler is removed in finally, so it doesn't outlive the test even when an
            // assertion fails.
            try
            {
                translate.LanguageName = "fr-FR";
                Assert.Equal(1, changed);
                Assert.Equal("Bidon vide !", translate.LanguageTranslateInformation("Driver", "E001", "Canister empty"));
                // A key missing from the pack returns the default passed in.
                Assert.Equal("Default", translate.LanguageTranslateInformation("Driver", "E999", "Default"));
                translate.LanguageName = "de-DE";
                Assert.Equal(2, changed);
                // de-DE has no file here, so switching to it still raises the event and returns
                // the default text.
                Assert.Equal("Canister empty", translate.LanguageTranslateInformation("Driver", "E001", "Canister empty"));
            }
            finally
            {
                translate.OnLanguageChangedEvent -= handler;
            }
        }

        [Fact]
        public void MaintenanceLogRecordsSumsAndUploads()
        {
            string dbpath = NewFolder();
            // Only LogEntry is given the path. LogStatistics and LogUpLoad are built without one
            // and still see these rows.
            LogEntry entry = new LogEntry(dbpath);
            DateTime now = DateTime.Now;
            entry.InputAddingColor(new AddingColorLog { DispenserCode = "D1", CanisterId = 3, ColorantsCode = "RED", AddingAmount = 1.5, InputDate = now });
            entry.InputAddingColor(new AddingColorLog { DispenserCode = "D1", CanisterId = 3, ColorantsCode = "RED", AddingAmount = 2.0, InputDate = now });
            entry.InputPumpPurge(new PumpPurgeLog { DispenserCode = "D1", CanisterId = 3, ColorantsCode = "RED", PumpId = 1, PurgeAmount = 0.5, InputDate = now });
            entry.InputBackFlow(new BackFlowLog { DispenserCode = "D1", CanisterId = 3, BFTimes = 2, InputDate = now });
            entry.InputStepMotorTimes(new StepMotorTimesLog { DispenserCode = "D1", StepMotorId = 1, RunTimes = 4 });
            entry.InputStepMotorTimes(new StepMotorTimesLog { DispenserCode = "D1", StepMotorId = 1, RunTimes = 6 });
            entry.InputCalibratedRecord(new CalibratedDataLog
            {
                CalRecord = new CalibratedRecord { DispenserCode = "D1", CanisterId = 3, PosId = 1, TypeFlag = 0, CalibratorTime = now },
                CalPointDataSet = new List<CalPointData> { new CalPointData { PumpId = 1, Steps = 1000, Amount = 0.25 } }
            });
            entry.InputCacheDriverJob(7, new byte[] { 1, 2, 3 });

            LogStatistics statistics = new LogStatistics();
            Assert.Equal(new[] { "D1" }, statistics.GetDispenserCodes());
            // The additions of 1.5 and 2.0 for the same canister and colorant sum to 3.5 within
            // the two-minute window around now.
            Assert.Equal(3.5, statistics.GetAddingColorStatis("D1", now.AddMinutes(-1), now.AddMinutes(1)).Single().TotalAmount);
            Assert.Equal(1, statistics.GetPumpPurgeStatis("D1", now.AddMinutes(-1), now.AddMinutes(1)).Single().TotalCount);
            // Run times sum per motor: 4 + 6 = 10.
            Assert.Equal(10, statistics.GetStepMotorTimesLogs("D1").Single().RunTimes);
            CalibratedRecord record = statistics.GetCalibratedRecordLogs("D1", 0, 3).Single();
            // RecordId links the calibration record to its point data.
            Assert.Equal(1000, statistics.GetCalPointDataSet(record.RecordId).Single().Steps);
            Assert.Equal(1, entry.GetCacheJobCount());
            Assert.Equal(new byte[] { 1, 2, 3 }, entry.GetCacheDriverJobs().Single());
            // The cached job is kept under id 7 with its bytes, and removing that id empties the
            // cache.
            entry.RemoveCacheDriverJob(7);
            Assert.Equal(0, entry.GetCacheJobCount());

            LogUpLoad upload = new LogUpLoad();
            XElement logs = upload.GetUpLoadLogs();
            Assert.Equal(4, logs.Elements().Count());
            // A second call returns the same four elements: reading a batch does not mark it as
            // sent.
            Assert.Equal(4, upload.GetUpLoadLogs().Elements().Count());
            upload.UpdateMaxIds();
            // UpdateMaxIds marks what was last read as sent, so the next batch is empty until a
            // new row arrives.
            Assert.Empty(upload.GetUpLoadLogs().Elements());
            entry.InputBackFlow(new BackFlowLog { DispenserCode = "D1", CanisterId = 4, BFTimes = 1, InputDate = now });
            Assert.Single(upload.GetUpLoadLogs().Elements());
            // that batch is not sent: an adding-colour upload after it leaves the back-flow row to send
            upload.GetAddingColorUpLoadLogs();
            upload.UpdateMaxIds();
            // The back-flow row is still returned, because UpdateMaxIds only moved past what the
            // last adding-colour read covered.
            Assert.Single(upload.GetUpLoadLogs().Elements());
        }

        /// <summary>
        /// Runs a step in an application domain based, like a program's, on the folder of
        /// SollaTra.Driver.dll with a trailing separator (the test host's domain has none under
        /// mono, so the licence would not find the file that dates its trial).
        /// </summary>
        internal static void RunInProgramDomain(CrossAppDomainDelegate step, string appbase = null)
        {
            AppDomain domain;
            // Trimming and then adding '/' leaves exactly one trailing separator, whether or not
            // the base already had one.
            lock (DomainLock) domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = (appbase ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/') + "/" });
            // mono's domain unload crashes now and then while driver threads are about (waiting
            // for an answer after a failed step): the domain is left to the end of the run
            domain.DoCallBack(step);
        }

        [Fact]
        public void LicenceGrantsTheTrialAndRefusesAMalformedCode()
        {
            RunInProgramDomain(CheckLicence);
        }

        private static void CheckLicence()
        {
            Assert.Equal(RegResult.RegSuccess, LimitManager.Instance.CheckSDKLimit());
            Assert.True(LimitManager.Instance.GetLimitDate() > DateTime.Today);
            // The trial must end after today and no later than 15 days from today.
            Assert.True(LimitManager.Instance.GetLimitDate() <= DateTime.Today.AddDays(15));
            Assert.Equal(RegResult.RegFailed, LimitManager.Instance.RegisterSDK("1234"));
            // A 4-character code and a 64-character code of A are both refused, and the check that
            // follows shows the refusal leaves the trial in force.
            Assert.Equal(RegResult.RegFailed, LimitManager.Instance.RegisterSDK(new string('A', 64)));
            Assert.Equal(RegResult.RegSuccess, LimitManager.Instance.CheckSDKLimit());
        }

        [Fact]
        public void CultureFixedConversionsRoundTrip()
        {
            // Trailing zeros are dropped: 1234.5 at 2 decimals gives 1234.5, not 1234.50.
            Assert.Equal("1234.5", 1234.5.ConvertDoubleToStringWithEn(2));
            // Rounded to 2 decimals, 1234.567 becomes 1234.57.
            Assert.Equal(1234.57, "1234.567".ConvertStringToDoubleWithEn(2));
            // The comma is taken as a group separator, not a decimal one.
            Assert.Equal(1234.5m, LanguageLocal.ConvertStringToDecimalWithSelf("1,234.5"));
            // 9.46 at 1 decimal rounds to 9.5.
            Assert.Equal("9.5", 9.46f.ConvertFloatToStringWithEn(1));
            DateTime date = new DateTime(2026, 3, 4, 5, 6, 7);
            string text = LanguageLocal.ConvertDateTimeToShortStringWithEn(date);
            // The short form puts the month first, with two-digit fields. Parsing it back must
            // give the same DateTime, seconds included.
            Assert.Equal("03/04/2026 05:06:07", text);
            Assert.Equal(date, LanguageLocal.ConvertStringToDateTimeWithEn(text));
        }
    }
}
