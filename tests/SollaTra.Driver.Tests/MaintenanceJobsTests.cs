/*
 * Exercises the dispenser's maintenance jobs on a virtual station whose .CCA is edited through the
 * VirtualStation constructor: purges, back flow, adding colour, exhaust air, agitation, nozzle
 * cleaning, valve repair, humidor and rush cleansing. Cca builds an Action<XDocument> edit, and
 * such edits are combined with + into one multicast delegate. Run queues a job and checks the next
 * DriverJobDone with Succeeded, and Notice takes the next prompt; the tests call station.Release
 * after each prompt a job raises. Results are checked against the saved canister levels and
 * against the maintenance log, read through Logs and BackFlowRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SollaTra.ColorExpert.Driver.Config;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.ColorExpert.MaintenanceLog;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class MaintenanceJobsTests
    {
        /// <summary>Sets values in a section of the .CCA ("Dispenser", "Channels/BaseInfo", ...).</summary>
        internal static Action<XDocument> Cca(string section, params object[] nameAndValue)
        {
            return cca =>
            {
                // Walks down the slash-separated path from the root, adding each missing element
                // as the first child, so "Channels/BaseInfo" works even on a file that lacks that
                // section.
                XElement e = cca.Root;
                foreach (string name in section.Split('/'))
                {
                    if (e.Element(name) == null) e.AddFirst(new XElement(name));
                    e = e.Element(name);
                }
                // Arguments go name, value, name, value. An odd count throws
                // IndexOutOfRangeException at the last name, and a name that is not a string fails
                // the cast. SetElementValue creates or replaces the child, and removes it when the
                // value is null.
                for (int i = 0; i < nameAndValue.Length; i += 2) e.SetElementValue((string)nameAndValue[i], nameAndValue[i + 1]);
            };
        }

        internal static MaintenanceJob Job(JobType type, params int[] canisterIds)
        {
            // An empty canister list becomes null rather than an empty array, so
            // Job(JobType.AllPurge) sends no CanisterIds at all.
            return new MaintenanceJob { DispenserCode = VirtualStation.Dispenser, JobType = type, CanisterIds = canisterIds.Length > 0 ? canisterIds : null };
        }

        /// <summary>Adds the maintenance job and returns its successful DriverJobDone.</summary>
        internal static DriverJobDoneEventArgs Run(VirtualStation station, MaintenanceJob job)
        {
            station.Dispatch.AddMaintenanceJob(job);
            // Blocks on the station's next DriverJobDone. That event has to belong to this job,
            // because Succeeded also checks the job type.
            return Succeeded(station.NextJobDone(), job.JobType);
        }

        internal static DriverJobDoneEventArgs Succeeded(DriverJobDoneEventArgs done, JobType type)
        {
            // The failure text carries the job type, the error code and the message, so a failed
            // run shows why it failed.
            Assert.True(done.IsSuccess, done.JobType + " " + done.ErrorCode + " " + done.ErrorMessage);
            Assert.Equal(type, done.JobType);
            return done;
        }

        /// <summary>The next notice, within the timeout.</summary>
        internal static DriverInformationEventArgs Notice(VirtualStation station)
        {
            DriverInformationEventArgs notice;
            // TryTake waits up to 30 seconds, and an empty queue after that fails the test instead
            // of hanging it.
            Assert.True(station.Notices.TryTake(out notice, 30000), "no DriverInformation");
            return notice;
        }

        /// <summary>The station's maintenance log (LogStatistics alone opens the last database saved in the settings).</summary>
        internal static LogStatistics Logs()
        {
            // The LogEntry instance is not kept; it is constructed before LogStatistics, which the
            // summary says opens the database last saved in the settings.
            new LogEntry(Configuration.DriverConfigPath);
            return new LogStatistics();
        }

        [Fact]
        public void PurgesTakeTheirAmountFromTheLevelsAndAreLogged()
        {
            VirtualStation.Run(Purges);
        }

        private static void Purges()
        {
            // canister 3 is the only one due for a smart purge: the others purge every 1000 h
            Action<XDocument> edit = Cca("Dispenser", "Purge", 1) + Cca("Channels/BaseInfo", "PurgeAmount", 2.5, "PurgeInterval", 0);
            // The explicit (int) conversion throws if a Channel has no CanisterId element.
            edit += cca => { foreach (XElement ch in cca.Root.Element("Channels").Elements("Channel").Where(c => (int)c.Element("CanisterId") != 3)) ch.SetElementValue("PurgeInterval", 1000); };
            VirtualStation station = new VirtualStation(edit);
            DateTime start = DateTime.Now.AddMinutes(-1);
            // Each case pairs a job with the canisters its result should list, in ascending order.
            // The part purge asks for 2, 1 and 9, and the test expects only 1 and 2 back.
            var cases = new[]
            {
                Tuple.Create(Job(JobType.AllPurge), new[] { 1, 2, 3, 4 }),
                Tuple.Create(Job(JobType.SmartPurge), new[] { 3 }),
                Tuple.Create(Job(JobType.PartPurge, 2, 1, 9), new[] { 1, 2 }),
                Tuple.Create(Job(JobType.SinglePurge, 3), new[] { 3 }),
            };
            foreach (var c in cases)
            {
                // ExtraPrams of a purge holds the list of purged canisters, each with PurgeStep
                // 2500 for the PurgeAmount of 2.5 set above.
                var purged = (List<PurgeAnalysisInfo>)Run(station, c.Item1).ExtraPrams;
                Assert.Equal(c.Item2, purged.Select(p => p.CanisterId));
                Assert.All(purged, p => Assert.Equal(2500, p.PurgeStep));
            }
            var levels = station.SavedLevels();
            // Each purge takes 2.5 from 1000. Canisters 1 and 2 were purged twice (all, part),
            // giving 995; canister 3 three times (all, smart, single), giving 992.5; canister 4
            // once, giving 997.5.
            Assert.Equal(new[] { 995.0, 995.0, 992.5, 997.5 }, new[] { levels[1], levels[2], levels[3], levels[4] });
            // The log is queried from a minute before the purges began to a minute after now, a
            // margin around the runs just made.
            var logged = Logs().GetPumpPurgeLogs(VirtualStation.Dispenser, start, DateTime.Now.AddMinutes(1));
            // There is one row per canister per purge, the same eight purges that set the levels
            // above.
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3, 3, 4 }, logged.Select(l => l.CanisterId).OrderBy(i => i));
            Assert.All(logged, l => Assert.Equal(2.5, l.PurgeAmount));
        }

        [Fact]
        public void BackFlowRunsInGroupsAndIsLogged()
        {
            VirtualStation.Run(BackFlow);
        }

        private static void BackFlow()
        {
            // Groups of three canisters, and three recirculations for each canister.
            VirtualStation station = new VirtualStation(Cca("Dispenser", "BackFlow", 1, "BackFlowGroupCount", 3) + Cca("Channels/BaseInfo", "RecirculationTimes", 3));
            station.Dispatch.AddMaintenanceJob(Job(JobType.BackFlow));
            // Four canisters in groups of three give two jobs, so two DriverJobDone events are
            // taken, one for each group.
            var groups = new[] { station.NextJobDone(), station.NextJobDone() }.Select(d => ((MaintenanceJob)Succeeded(d, JobType.BackFlow).DriverJob).CanisterIds).ToList();
            Assert.Equal(new[] { 3, 1 }, groups.Select(g => g.Length));
            // Group sizes are 3 then 1, and sorted together the groups cover every canister
            // exactly once.
            Assert.Equal(new[] { 1, 2, 3, 4 }, groups.SelectMany(g => g).OrderBy(i => i));
            // Each canister is logged once, with the three recirculation times.
            Assert.Equal(new[] { "1:3", "2:3", "3:3", "4:3" }, BackFlowRows());
        }

        /// <summary>The back-flow log as "canister:times", by canister.</summary>
        internal static IEnumerable<string> BackFlowRows()
        {
            // Reads the BackFlow table directly through SqlliteHelper, one row per canister in
            // ascending order.
            var rows = SqlliteHelper.ExecDataSet("SELECT CanisterId, BFTimes FROM BackFlow ORDER BY CanisterId").Tables[0].Rows;
            return rows.Cast<System.Data.DataRow>().Select(r => r[0] + ":" + r[1]).ToList();
        }

        [Fact]
        public void AddingColourMovesToTheCanisterAndTheRefillIsLoggedAndFlowedBack()
        {
            VirtualStation.Run(AddingColour);
        }

        private static void AddingColour()
        {
            VirtualStation station = new VirtualStation(Cca("Dispenser", "BackFlow", 1, "BackFlowAfterAddColor", 1));
            DateTime start = DateTime.Now.AddMinutes(-1);
            // one job a canister on a sequence machine, each waiting for the refill
            station.Dispatch.AddMaintenanceJob(Job(JobType.AddingColor, 2, 4));
            foreach (int canister in new[] { 2, 4 })
            {
                // Canister 2's job is checked first, then its AddColor prompt, then Release; only
                // after that is canister 4's job awaited.
                Assert.Equal(new[] { canister }, ((MaintenanceJob)Succeeded(station.NextJobDone(), JobType.AddingColor).DriverJob).CanisterIds);
                Assert.Equal(NoticeType.AddColor, Notice(station).NoticeType);
                station.Release();
            }

            // 1000 + 1500 would pass canister 3's max level of 2000: that change is dropped
            station.Dispatch.AddCanisterLevel(VirtualStation.Dispenser, new Dictionary<int, double> { { 2, 500 }, { 3, 1500 } });
            // Canister 2 rises from 1000 to 1500, while canister 3 stays at 1000.
            var levels = station.SavedLevels();
            Assert.Equal(1500, levels[2], 3);
            Assert.Equal(1000, levels[3], 3);
            // BackFlowAfterAddColor queues a back flow for canister 2 alone, since canister 3's
            // change was dropped.
            Assert.Equal(new[] { 2 }, ((MaintenanceJob)Succeeded(station.NextJobDone(), JobType.BackFlow).DriverJob).CanisterIds);
            // Single() fails unless exactly one refill was logged: the 500 added to canister 2,
            // which holds R01.
            var refill = Logs().GetAddingColorLogs(VirtualStation.Dispenser, start, DateTime.Now.AddMinutes(1)).Single();
            Assert.Equal(new object[] { 2, "R01", 500.0 }, new object[] { refill.CanisterId, refill.ColorantsCode, refill.AddingAmount });
            Assert.Equal(new[] { "2:1" }, BackFlowRows());
        }

        [Fact]
        public void ExhaustAirAgitationAndExhaustWindRun()
        {
            VirtualStation.Run(AirAndAgitation);
        }

        private static void AirAndAgitation()
        {
            // ExhaustingAirTimes 6 is the number of blows each canister's job is expected to
            // carry.
            VirtualStation station = new VirtualStation(Cca("Dispenser", "ExhaustAir", 1, "InnerExhaustAir", 1, "ExhaustWind", 1) + Cca("Channels/BaseInfo", "ExhaustingAirTimes", 6));
            // Split mode is switched on through the Dispensers settings group rather than in the
            // .CCA.
            station.Dispatch.SetConfigValues(new Dictionary<string, string> { { "SplitExhaustAirJob", "1" } }, "Dispensers");
            // split: one job a canister, each with the configured number of blows
            station.Dispatch.AddMaintenanceJob(Job(JobType.ExhaustAir, 1, 3));
            var blown = new[] { station.NextJobDone(), station.NextJobDone() }.Select(d => (MaintenanceJob)Succeeded(d, JobType.ExhaustAir).DriverJob).ToList();
            // The two one-canister jobs are sorted before comparing, so the order in which they
            // finished does not matter.
            Assert.Equal(new[] { "1:6", "3:6" }, blown.Select(j => j.CanisterIds.Single() + ":" + j.ExhaustAirTimes).OrderBy(s => s));

            // With no canisters given, the inner exhaust air job comes back listing all four.
            Assert.Equal(new[] { 1, 2, 3, 4 }, ((MaintenanceJob)Run(station, Job(JobType.InnerExhaustAir)).DriverJob).CanisterIds);
            foreach (JobType type in new[] { JobType.StartAgitate, JobType.StopAgitate, JobType.StartExhaustWind, JobType.StopExhaustWind })
            {
                // Each start and stop of agitation and exhaust wind is a job of its own with
                // AgitationTime 5, and each must succeed.
                Run(station, new MaintenanceJob { DispenserCode = VirtualStation.Dispenser, JobType = type, AgitationTime = 5 });
            }
        }

        [Fact]
        public void NozzleValveHumidorAndRushCleansingJobsMoveAndAsk()
        {
            VirtualStation.Run(NozzleValveHumidor);
        }

        private static void NozzleValveHumidor()
        {
            VirtualStation station = new VirtualStation(Cca("Dispenser", "Humidor", 1, "RushCleansing", 1));
            // one clean-nozzle job a canister, each asking to clean its nozzle
            station.Dispatch.AddMaintenanceJob(Job(JobType.CleanNozzle, 2, 4));
            // The prompt text names the canister, so each notice is matched to the job just
            // finished before Release lets the next one run.
            foreach (int canister in new[] { 2, 4 })
            {
                Assert.Equal(new[] { canister }, ((MaintenanceJob)Succeeded(station.NextJobDone(), JobType.CleanNozzle).DriverJob).CanisterIds);
                Assert.Equal("Please clean the nozzle of canister " + canister + ".", Notice(station).NoticeText);
                station.Release();
            }
            // Valve repair, opening the humidor and closing it run one at a time; the first two
            // each raise a prompt, which is released before the next job.
            Run(station, Job(JobType.RepairValve, 3));
            Assert.Equal(DriverMessageKeys.PleaseCorrectValve, Notice(station).NoticeCode);
            station.Release();
            Run(station, Job(JobType.OpenHumidor));
            Assert.Equal(DriverMessageKeys.HumidorCleanNozzle, Notice(station).NoticeCode);
            station.Release();
            Run(station, Job(JobType.CloseHumidor));

            // a rush cleansing follows a dispense, at the canister the dispenser stopped at
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("B01", 2.0));
            Succeeded(station.NextJobDone(), JobType.Dispense);
            Assert.Equal(new[] { 3 }, ((MaintenanceJob)Succeeded(station.NextJobDone(), JobType.RushCleansing).DriverJob).CanisterIds);
            // B01 is in canister 3, so the dispense takes 1000 − 2.0 = 998, and the level still
            // reads 998 after the rush cleansing at that canister.
            Assert.Equal(998, station.SavedLevels()[3], 3);
        }
    }
}
