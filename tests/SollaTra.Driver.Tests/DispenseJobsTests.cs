/*
 * Runs the dispensing driver end to end against a VirtualStation. Each public test hands a private
 * body to Run, which wraps it in a serializable InDomain and passes it to VirtualStation.Run, so a
 * failure comes back as exception text. A body builds a station, optionally editing its CCA before
 * start or other files through prepare, and changes settings with Configure. It then adds jobs to
 * Dispatch and blocks on NextJobDone, NextNotice or WaitForJobs, answering each prompt in turn
 * with Answer. Results are checked through Dispensed, which rounds actual amounts over cache and
 * normal sub-jobs, and through the saved canister levels, which start at 1000.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class DispenseJobsTests
    {
        [Theory]
        [InlineData("SingleSequenceDispense")]
        [InlineData("DoubleSequenceDispense")]
        [InlineData("DiffSequenceDispense")]
        [InlineData("SingleSimultDispense")]
        [InlineData("DoubleSimultDispense")]
        [InlineData("DiffSimultDispense")]
        [InlineData("MixedSimultDispense")]
        [InlineData("DoubleCarDispense")]
        public void EachDispenserTypeDispensesTwoColorants(string type)
        {
            // The dispenser type travels as the string argument through InDomain to the body.
            Run(DispenseOnType, type);
        }

        private static void DispenseOnType(string type)
        {
            // Diff types have a second (B) pump, pump model 3, beside each canister's model 2 pump
            bool diff = type.StartsWith("Diff");
            // The first lambda edits the dispenser's CCA document; prepare gets the station
            // itself, so it can edit any other file under its data path.
            VirtualStation station = new VirtualStation(cca =>
            {
                cca.Descendants("DispenserType").Single().Value = type;
                // For Diff types the channels 1-4 are copied as 5-8 with pump model 3 in the CCA,
                // and copied unchanged in D1.CAL, so the B channels exist in both files.
                if (diff) AddBChannels(cca, b => b.Element("PumpModel").Value = "3");
            }, prepare: s => { if (diff) s.EditXml(@"Driver/Dispensers/D1/D1.CAL", cal => AddBChannels(cal, b => { })); });
            // 30 ml of R01 is more than a Diff type's A pump stroke (25.5 ml): both pumps dispense
            DispenseJob job = VirtualStation.DispenseJob("Y01", 1.5, "R01", 30);
            station.Dispatch.AddDispenseJob(job);
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
            // Dispensed keeps ingredient order, so Y01 comes first and R01 second.
            Assert.Equal(new[] { 1.5, 30 }, Dispensed(job));
            var levels = station.SavedLevels();
            // Levels are indexed by canister id, with Y01 in canister 1 and R01 in canister 2:
            // 1000 - 1.5 = 998.5, and 1000 - 30 = 970.
            Assert.Equal(998.5, levels[1], 3);
            Assert.Equal(970, levels[2], 3);
        }

        [Fact]
        public void MinimumAmountRuleRefusesDropsOrAsks()
        {
            Run(MinimumAmountRule);
        }

        private static void MinimumAmountRule(string arg)
        {
            VirtualStation station = new VirtualStation();
            // rule 0: volume below 1 ml refuses the job, naming only the small colorant
            Configure(station, "MinDispenseAmount", "1", "MinDispenseRule", "0");
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("Y01", 0.5, "R01", 2));
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.Equal(DriverValidKeys.BeyondMinVolume, done.ErrorCode);
            Assert.Contains("Y01", done.ErrorMessage);
            Assert.DoesNotContain("R01", done.ErrorMessage);

            // rule 1: the small colorant is dropped, the rest dispensed
            Configure(station, "MinDispenseRule", "1");
            DispenseJob job = VirtualStation.DispenseJob("Y01", 0.5, "R01", 2);
            station.Dispatch.AddDispenseJob(job);
            Assert.True(station.NextJobDone().IsSuccess);
            // The dropped colorant is removed from the sub-job's ingredients, not just skipped.
            Assert.Equal(new[] { "R01" }, job.SubJobs[0].ColorIngredients.Select(i => i.ComponentCode));
            // Y01 is untouched at 1000, and R01 drops by its 2 ml to 998.
            Assert.Equal(1000, station.SavedLevels()[1], 3);
            Assert.Equal(998, station.SavedLevels()[2], 3);

            // rule 12: by weight (0.9 ml x 1.2 = 1.08 g stays, 0.7 ml x 1.25 = 0.875 g goes), asking first
            Configure(station, "MinDispenseRule", "12");
            // The first pass answers no, which aborts the job; the second answers yes, which
            // dispenses 0.9 ml of Y01 alone.
            foreach (int answer in new[] { 0, 1 })
            {
                job = VirtualStation.DispenseJob("Y01", 0.9, "R01", 0.7);
                job.SubJobs[0].ColorIngredients[0].Density = 1.2;
                job.SubJobs[0].ColorIngredients[1].Density = 1.25;
                station.Dispatch.AddDispenseJob(job);
                Assert.Contains("R01", NextNotice(station, DriverValidKeys.BeyondMinVolume1).NoticeText);
                Answer(station, answer);
                done = station.NextJobDone();
                Assert.Equal(answer == 1, done.IsSuccess);
                // A successful job may carry a null error code, so the ?? "" makes it compare
                // equal to the empty string.
                Assert.Equal(answer == 1 ? "" : "Abort", done.ErrorCode ?? "");
            }
            // Only the accepted pass took Y01 (1000 - 0.9 = 999.1); R01 was dropped both times and
            // stays at 998.
            Assert.Equal(999.1, station.SavedLevels()[1], 3);
            Assert.Equal(998, station.SavedLevels()[2], 3);
        }

        [Fact]
        public void BigAmountExcipientAndBaseSplitsDispenseInSubJobs()
        {
            Run(Splits);
        }

        private static void Splits(string arg)
        {
            // Listing W01 under PrintBaseSet makes a W01 ingredient count as a print base, which
            // the excipient split relies on.
            VirtualStation station = new VirtualStation(prepare: s => s.EditXml(@"Driver/DispensersConfig.XML",
                x => x.Root.Element("Dispensers").Add(new XElement("PrintBaseSet", new XElement("PrintBase", "W01")))));
            // big amount by volume: 45 ml in portions of at most 20 ml
            Configure(station, "BigAmountSplit", "1", "SplitAmount", "20");
            // 45 ml over a 20 ml limit needs three portions, so Y01 is split evenly into 3 × 15
            // ml; R01's 5 ml needs no split.
            DispenseJob job = DispenseAll(station, "Y01", 45, "R01", 5);
            Assert.True(job.IsSplitColor);
            Assert.Equal(new[] { 15, 15, 15, 5.0 }, Dispensed(job));
            // big amount by count: one colorant a sub-job, largest first
            Configure(station, "BigAmountSplit", "2", "SplitCount", "1");
            // With one colorant a sub-job, R01 (2 ml) goes before Y01 (1 ml) because the larger
            // amount comes first.
            Assert.Equal(new[] { 2, 1.0 }, Dispensed(DispenseAll(station, "Y01", 1, "R01", 2)));
            // Y01 has given 45 + 1 ml (1000 - 46 = 954), and R01 has given 5 + 2 ml (1000 - 7 =
            // 993).
            Assert.Equal(954, station.SavedLevels()[1], 3);
            Assert.Equal(993, station.SavedLevels()[2], 3);

            // excipient (a print base of the formula) after the colorants
            Configure(station, "BigAmountSplit", "0", "ExcipientSplit", "1");
            job = DispenseAll(station, "W01", 10, "Y01", 2);
            // Cache sub-jobs are read before the normal ones, so Y01 ahead of W01 means the
            // colorant went out first.
            Assert.Equal(new[] { "Y01", "W01" }, job.CacheSubJobs.Concat(job.SubJobs).Select(s => s.ColorIngredients.Single().ComponentCode));

            // base: 30 % of the base amount first, the colorants, then the rest of the base
            Configure(station, "ExcipientSplit", "0", "UseState", "1", "Proportion", "30");
            job = VirtualStation.DispenseJob("Y01", 2);
            job.BasePrint = "W01";
            job.BaseAmount = 100;
            station.Dispatch.AddDispenseJob(job);
            Assert.True(station.NextJobDone().IsSuccess);
            // Of BaseAmount 100, 30 % gives 30 first, then Y01's 2, then the remaining 70.
            Assert.Equal(new[] { 30, 2, 70.0 }, Dispensed(job));
            // Y01 lost 2 more in each of the last two jobs (954 - 4 = 950); W01 in canister 4 gave
            // 10 + 100 (1000 - 110 = 890).
            Assert.Equal(950, station.SavedLevels()[1], 3);
            Assert.Equal(890, station.SavedLevels()[4], 3);
        }

        [Fact]
        public void TwoDispensersShareOutPastesAndAnIntegratedJob()
        {
            Run(TwoDispensers);
        }

        private static void TwoDispensers(string arg)
        {
            // D2: a copy of D1 whose canister 3 holds G01 instead of B01
            VirtualStation station = new VirtualStation(prepare: s =>
            {
                // D2's files are copies of D1's, renamed D2.* by extension, so the same
                // calibration and levels apply.
                string d2 = Path.Combine(s.DataPath, "Driver", "Dispensers", "D2");
                Directory.CreateDirectory(d2);
                foreach (string file in Directory.GetFiles(s.DispenserFolder))
                    File.Copy(file, Path.Combine(d2, "D2" + Path.GetExtension(file)));
                s.EditXml(@"Driver/Dispensers/D2/D2.CCA", cca =>
                {
                    cca.Descendants("DispenserCode").Single().Value = "D2";
                    cca.Descendants("ComponentCode").Single(c => c.Value == "B01").Value = "G01";
                });
                s.EditXml(@"Driver/DispensersConfig.XML", x =>
                {
                    x.Root.Element("Dispensers").Element("DispenserSet").Add(new XElement("Dispenser", "D2"));
                    // MultiDispense and Integrated are both switched on so pastes and jobs can be
                    // shared between D1 and D2.
                    x.Root.Element("Dispensers").Add(new XElement("MultiDispense", 1), new XElement("Integrated", 1));
                });
            });
            Assert.True(station.Dispatch.CheckDriverHasComponent("G01"));
            // G01 exists only on D2, so the check with D1 as dispenser fails.
            Assert.False(station.Dispatch.CheckDriverHasComponent("G01", "D1"));
            // The amounts come back grouped by dispenser code; a colorant no dispenser holds (ZZZ)
            // lands under the empty-string key.
            var shares = station.Dispatch.SplitAssignedPaste(new Dictionary<string, double> { { "Y01", 1 }, { "G01", 2 }, { "ZZZ", 3 } });
            Assert.Equal(1, shares["D1"]["Y01"]);
            Assert.Equal(2, shares["D2"]["G01"]);
            Assert.Equal(3, shares[""]["ZZZ"]);

            // an integrated job without a dispenser: B01 from D1, G01 from D2
            DispenseJob job = VirtualStation.DispenseJob("B01", 4, "G01", 6);
            // Clearing the dispenser code leaves it to the integrated mode to send each colorant
            // to the dispenser that holds it.
            job.DispenserCode = null;
            station.Dispatch.AddDispenseJob(job);
            Assert.True(station.NextJobDone().IsSuccess);
            // B01 is in D1's canister 3: 1000 - 4 = 996.
            Assert.Equal(996, station.SavedLevels()[3], 3);
            string d2lev = Path.Combine(station.DataPath, "Driver", "Dispensers", "D2", "D2.LEV");
            // D2's level is read straight from its LEV file: canister 3 holds G01 there, 1000 - 6
            // = 994.
            Assert.Equal(994, (double)XDocument.Load(d2lev).Descendants("Canister").Single(c => (int)c.Element("CanisterId") == 3).Element("CurrentAmount"), 3);
        }

        [Fact]
        public void PrepareJobFindsTheFirstPositionOfItsColorants()
        {
            Run(Prepare);
        }

        private static void Prepare(string arg)
        {
            VirtualStation station = new VirtualStation();
            DispensePrepareJob job = new DispensePrepareJob { JobType = JobType.DispensePrepare, ComponentCodeSet = new List<string> { "B01", "R01" } };
            station.Dispatch.AddDispensePrepareJob(job);
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
            Assert.Equal("D1", job.DispenserCode);
            // R01 sits in canister 2 and B01 in canister 3; the ids are sorted because their order
            // is not part of the check.
            Assert.Equal(new[] { 2, 3 }, job.CanisterIdSet.OrderBy(c => c));
            // a sequence dispenser is sent to the first of the positions, from where it stands
            Assert.Equal(new[] { 2 }, job.PosIdSet);
        }

        [Fact]
        public void JobListIsShownReorderedDeletedAndCleared()
        {
            Run(JobListEdits);
        }

        private static void JobListEdits(string arg)
        {
            VirtualStation station = new VirtualStation();
            // with the put-can prompt the first job holds the dispenser while the others wait
            Configure(station, "DisplayPutOrMoveDialog", "1");
            DispenseJob running = VirtualStation.DispenseJob("Y01", 1);
            station.Dispatch.AddDispenseJob(running);
            // This first prompt is left unanswered, so the running job stays on the dispenser and
            // the jobs added next can only wait.
            NextNotice(station, DriverMessageKeys.PleasePutCan);
            // The amounts 2 to 5 keep the queued jobs distinct from the running one.
            for (int i = 2; i <= 5; i++) station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("Y01", i));
            int[] ids = WaitForJobs(station, 5);
            Assert.Equal(running.JobId, ids[0]);
            // The running job is still in state Preproces while its prompt waits.
            Assert.Equal(JobState.Preproces, station.Dispatch.DriverJobSet[0].JobState);

            // Moving ids[1] to ids[4]'s place swaps the two, which gives the order 0, 4, 2, 3, 1
            // checked next.
            station.Dispatch.ReorderJob(ids[1], ids[4]);
            Assert.Equal(new[] { ids[0], ids[4], ids[2], ids[3], ids[1] }, WaitForJobs(station, 5));
            station.Dispatch.DeleteWaitingJob(ids[2]);
            Assert.Equal(new[] { ids[0], ids[4], ids[3], ids[1] }, WaitForJobs(station, 4));
            // Only waiting jobs are cleared; the running job at the head stays.
            station.Dispatch.ClearWaitingJobs();
            Assert.Equal(new[] { ids[0] }, WaitForJobs(station, 1));

            // clearing all jobs aborts the running one too
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("Y01", 6));
            WaitForJobs(station, 2);
            station.Dispatch.ClearAllJobs();
            DriverJobDoneEventArgs done = station.NextJobDone();
            // The done event is for the running job, not for the waiting job 6 that was cleared
            // with it.
            Assert.Same(running, done.DriverJob);
            Assert.Equal("Abort", done.ErrorCode);
            WaitForJobs(station, 0);
            // The prompt still waiting after the abort is answered before the next job is added.
            Answer(station, 1);

            // the dispenser is free: the next job is dispensed, and only it
            DispenseJob job = VirtualStation.DispenseJob("Y01", 7);
            station.Dispatch.AddDispenseJob(job);
            NextNotice(station, DriverMessageKeys.PleasePutCan);
            Answer(station, 1);
            done = station.NextJobDone();
            Assert.Same(job, done.DriverJob);
            Assert.True(done.IsSuccess);
            NextNotice(station, DriverMessageKeys.MoveGoCan);
            Answer(station, 1);
            // Only job 7 reached the pumps: 1000 - 7 = 993.
            Assert.Equal(993, station.SavedLevels()[1], 3);
        }

        [Fact]
        public void PromptAnswersGoOnFreeOrAbandonTheDispenser()
        {
            Run(PromptAnswers);
        }

        private static void PromptAnswers(string arg)
        {
            VirtualStation station = new VirtualStation();
            Configure(station, "DisplayPutOrMoveDialog", "1");
            // yes: the can is placed, the job dispensed, the can taken away
            DispenseJob job = VirtualStation.DispenseJob("Y01", 1);
            station.Dispatch.AddDispenseJob(job);
            NextNotice(station, DriverMessageKeys.PleasePutCan);
            Answer(station, 1);
            Assert.True(station.NextJobDone().IsSuccess);
            NextNotice(station, DriverMessageKeys.MoveGoCan);
            Answer(station, 1);

            // abandon: the job stays on the dispenser until it is aborted
            job = VirtualStation.DispenseJob("Y01", 2);
            station.Dispatch.AddDispenseJob(job);
            NextNotice(station, DriverMessageKeys.PleasePutCan);
            // A negative answer abandons the prompt without ending the job.
            Answer(station, -1);
            DriverJobDoneEventArgs done;
            // Within one second no job-done event arrives, and the job is still the only one on
            // the list.
            Assert.False(station.JobsDone.TryTake(out done, 1000));
            Assert.Same(job, station.Dispatch.DriverJobSet.Single());
            station.Dispatch.AbortExecutiveJob(VirtualStation.Dispenser);
            done = station.NextJobDone();
            Assert.Equal("Abort", done.ErrorCode);
            WaitForJobs(station, 0);

            // no: a refused job (unknown colorant) frees the dispenser
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("ZZZ", 1));
            Assert.False(station.NextJobDone().IsSuccess);
            // Answering no after the refused job frees the dispenser for the next job.
            Answer(station, 0);
            job = VirtualStation.DispenseJob("Y01", 4);
            station.Dispatch.AddDispenseJob(job);
            NextNotice(station, DriverMessageKeys.PleasePutCan);
            Answer(station, 1);
            Assert.True(station.NextJobDone().IsSuccess);
            NextNotice(station, DriverMessageKeys.MoveGoCan);
            Answer(station, 1);
            // Only jobs 1 and 4 were dispensed (1000 - 1 - 4 = 995); job 2 was aborted and ZZZ
            // refused.
            Assert.Equal(995, station.SavedLevels()[1], 3);
        }

        [Fact]
        public void PausedJobContinuesOrIsAborted()
        {
            Run(ContinueOrAbort);
        }

        private static void ContinueOrAbort(string arg)
        {
            // a simultaneous dispenser with the laser-position prompt waits for ContinueJob
            VirtualStation station = new VirtualStation(cca =>
            {
                cca.Descendants("DispenserType").Single().Value = "SingleSimultDispense";
                cca.Root.Element("Dispenser").Add(new XElement("DisplayLaserPosDialog", 1));
            });
            // The first pass aborts at the prompt and the second continues it, on the same
            // station.
            foreach (bool abort in new[] { true, false })
            {
                DispenseJob job = VirtualStation.DispenseJob("Y01", 1, "R01", 2);
                station.Dispatch.AddDispenseJob(job);
                NextNotice(station, DriverMessageKeys.ContinueDispenseing);
                if (abort) station.Dispatch.AbortExecutiveJob(VirtualStation.Dispenser);
                else station.Dispatch.ContinueJob(VirtualStation.Dispenser);
                DriverJobDoneEventArgs done = station.NextJobDone();
                Assert.Equal(!abort, done.IsSuccess);
                // An aborted job reports zero for both ingredients.
                Assert.Equal(abort ? new[] { 0, 0.0 } : new[] { 1, 2.0 }, Dispensed(job));
            }
            // The levels reflect only the continued pass: Y01 1000 - 1 = 999, R01 1000 - 2 = 998.
            Assert.Equal(999, station.SavedLevels()[1], 3);
            Assert.Equal(998, station.SavedLevels()[2], 3);
        }

        [Fact]
        public void QueuedJobsAndACloseFollowEachOtherOnASimultaneousDispenser()
        {
            Run(QueuedJobsThenClose);
        }

        private static void QueuedJobsThenClose(string arg)
        {
            VirtualStation station = new VirtualStation(cca => cca.Descendants("DispenserType").Single().Value = "SingleSimultDispense");
            // The shut-down result arrives as an event, so it is queued here and taken with a
            // timeout below.
            var closed = new System.Collections.Concurrent.BlockingCollection<DriverShutDownDoneEventArgs>();
            station.Dispatch.DriverShutDownDone += (s, e) => closed.Add(e);
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("Y01", 1));
            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("R01", 2));
            for (int i = 0; i < 2; i++)
            {
                DriverJobDoneEventArgs done = station.NextJobDone();
                Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
            }
            station.Dispatch.ShutDownDispensers();
            DriverShutDownDoneEventArgs shutdown;
            // Up to 30 s are allowed for the shut-down to report back.
            Assert.True(closed.TryTake(out shutdown, 30000), "no DriverShutDownDone");
            Assert.True(shutdown.IsSuccess, shutdown.ErrorCode + " " + shutdown.ErrorText);
            // Both queued jobs were dispensed: Y01 1000 - 1, R01 1000 - 2.
            Assert.Equal(999, station.SavedLevels()[1], 3);
            Assert.Equal(998, station.SavedLevels()[2], 3);
        }

        [Fact]
        public void ErrorReplyEndsTheJobAndItsRetryDispensesTheRest()
        {
            // The body is still wrapped in InDomain, so its failures come back as text.
            VirtualStation.RunApart(new InDomain(ErrorAndRetry, null).Invoke);
        }

        private static void ErrorAndRetry(string arg)
        {
            // E13 may be retried on this simultaneous dispenser, which waits for ContinueJob
            VirtualStation station = new VirtualStation(cca =>
            {
                cca.Descendants("DispenserType").Single().Value = "SingleSimultDispense";
                cca.Root.Element("Dispenser").Add(new XElement("DisplayLaserPosDialog", 1));
                cca.Root.Element("ReTryError").Add(new XElement("Error", "E13"));
            });
            // 45 ml of R01 come in three steps a second apart; the error comes after the first
            DispenseJob job = VirtualStation.DispenseJob("Y01", 10, "R01", 45);
            station.Dispatch.AddDispenseJob(job);
            NextNotice(station, DriverMessageKeys.ContinueDispenseing);
            station.Dispatch.ContinueJob(VirtualStation.Dispenser);
            // R01 is the job's second ingredient.
            ColorIngredient r01 = job.SubJobs[0].ColorIngredients[1];
            // Polls every 50 ms, for at most 5 s, until some R01 has gone out, so the error is
            // injected mid-dispense.
            for (int i = 0; i < 100 && r01.DispensedAmount <= 0; i++) Thread.Sleep(50);
            VirtualStation.InjectError("EVA13");
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.False(done.IsSuccess);
            Assert.Equal("E13", done.ErrorCode);
            Assert.Equal(ButtonType.ReTryButton, NextNotice(station, "E13").ButtonType);
            // Y01 is complete, and R01 stands at 20 of 45 ml when the E13 error ends the job.
            Assert.Equal(new[] { 10, 20.0 }, Dispensed(job));

            station.Dispatch.ReTryDispenseJob(job);
            NextNotice(station, DriverMessageKeys.ContinueDispenseing);
            station.Dispatch.ContinueJob(VirtualStation.Dispenser);
            done = station.NextJobDone();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
            DispenseJob retry = (DispenseJob)done.DriverJob;
            // The retry job holds only what is still owed, 45 - 20 = 25 ml of R01.
            Assert.Equal(new[] { 25.0 }, Dispensed(retry));
            // Over both jobs the full target went out: Y01 1000 - 10, R01 1000 - 45.
            Assert.Equal(990, station.SavedLevels()[1], 3);
            Assert.Equal(955, station.SavedLevels()[2], 3);
        }

        [Fact]
        public void WeighedShortfallIsFoundAndRepaired()
        {
            Run(Repair);
        }

        private static void Repair(string arg)
        {
            // a double-car dispenser weighing on the manual scale, whose readings come from files
            VirtualStation station = new VirtualStation(cca =>
            {
                cca.Descendants("DispenserType").Single().Value = "DoubleCarDispense";
                // Weighing is enabled on the dispenser, and prepare writes a CalibratorConfig
                // whose scale is Manual with a 20000 read timeout.
                cca.Root.Add(new XElement("ElectronScale", new XElement("WeighingEnable", 1), new XElement("ReadScaleDelayed", 0)));
            }, prepare: s => new XDocument(new XElement("CalibratorConfig", new XElement("Calibrator"),
                new XElement("Scales", new XElement("CustomScale"), new XElement("Scale", new XElement("ScaleType", "Manual"), new XElement("ReadTimeout", 20000)))))
                .Save(Path.Combine(s.DataPath, "Driver", "CalibratorConfig.XML")));
            // 10 ml of Y01 (12 g) weigh 11 g: out of tolerance; continued, the job ends short
            DispenseJob job = VirtualStation.DispenseJob("Y01", 10);
            // At density 1.2, 10 ml is expected to weigh 12 g, so the 11 g reading below is 1 g
            // short.
            job.SubJobs[0].ColorIngredients[0].Density = 1.2;
            station.Dispatch.AddDispenseJob(job);
            Weigh(11);
            NextNotice(station, DriverExceptionKeys.BeyondTolerance);
            station.Dispatch.ContinueJob(VirtualStation.Dispenser);
            Assert.True(station.NextJobDone().IsSuccess);
            // Continuing past the tolerance notice leaves the job marked as needing repair.
            Assert.True(station.Dispatch.IsNeedRepairDispense(job));

            // the repair dispenses the missing gram (0.833 ml), which weighs right
            station.Dispatch.RepairDispenseJob(job);
            Weigh(1);
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
            DispenseJob repair = (DispenseJob)done.DriverJob;
            // The missing 1 g at density 1.2 is 1 / 1.2 = 0.833 ml.
            Assert.Equal(0.833, repair.SubJobs[0].ColorIngredients.Single().PreferredAmount, 3);
            // The repair job weighed right (1 g), so it needs no further repair.
            Assert.False(station.Dispatch.IsNeedRepairDispense(repair));
            // 1000 - 10 - 0.833 = 989.167: the first job is counted at its full 10 ml.
            Assert.Equal(989.167, station.SavedLevels()[1], 3);
            // The reading file is removed so no stale weight is left in the working directory.
            File.Delete("readweight.wg");
        }

        /// <summary>Answers the manual scale's next reading request (ready.sig) with the weight.</summary>
        private static void Weigh(double grams)
        {
            // Polls every 100 ms, for at most 30 s, for the request file.
            for (int i = 0; i < 300 && !File.Exists("ready.sig"); i++) Thread.Sleep(100);
            // The request file is deleted so the next Weigh call waits for a fresh request.
            File.Delete("ready.sig");
            // Invariant culture keeps the decimal separator a dot, whatever the machine's locale.
            File.WriteAllText("readweight.wg", grams.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>Waits until the job list holds the given number of jobs; their ids, in list order.</summary>
        private static int[] WaitForJobs(VirtualStation station, int count)
        {
            // Polls every 100 ms, for at most 10 s; the assertion below still fails if the count
            // was never reached.
            for (int i = 0; i < 100 && station.Dispatch.DriverJobSet.Count != count; i++) Thread.Sleep(100);
            var ids = station.Dispatch.DriverJobSet.Select(j => j.JobId).ToArray();
            Assert.Equal(count, ids.Length);
            return ids;
        }

        /// <summary>Adds a job and waits until it is done, successfully.</summary>
        private static DispenseJob DispenseAll(VirtualStation station, params object[] codeAndAmount)
        {
            DispenseJob job = VirtualStation.DispenseJob(codeAndAmount);
            station.Dispatch.AddDispenseJob(job);
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
            return job;
        }

        /// <summary>The dispensed amounts of the job's ingredients, in the order of its sub-jobs.</summary>
        private static double[] Dispensed(DispenseJob job)
        {
            // Rounding to 3 places lets the tests compare whole arrays for equality; cache
            // sub-jobs come first, as they are dispensed first.
            return job.CacheSubJobs.Concat(job.SubJobs).SelectMany(s => s.ColorIngredients).Select(i => Math.Round(i.DispensedAmount, 3)).ToArray();
        }

        /// <summary>Sets station-wide settings as the program does.</summary>
        internal static void Configure(VirtualStation station, params string[] nameAndValue)
        {
            var dict = new Dictionary<string, string>();
            // Arguments are read in name, value pairs; a repeated name keeps its last value, and
            // an odd count throws on the missing value.
            for (int i = 0; i < nameAndValue.Length; i += 2) dict[nameAndValue[i]] = nameAndValue[i + 1];
            // The values go to the DispensersConfig section.
            station.Dispatch.SetConfigValues(dict, "DispensersConfig");
        }

        /// <summary>The next notice with the given code, within 30 s.</summary>
        internal static DriverInformationEventArgs NextNotice(VirtualStation station, string code)
        {
            DriverInformationEventArgs notice;
            // Notices with other codes are taken and discarded; each wait allows up to 30 s.
            while (station.Notices.TryTake(out notice, 30000))
            {
                if (notice.NoticeCode == code) return notice;
            }
            throw new TimeoutException("no notice " + code);
        }

        /// <summary>Answers the prompt waiting (1 yes, 0 no, negative abandon).</summary>
        internal static void Answer(VirtualStation station, int result)
        {
            Thread.Sleep(200);
            station.Dispatch.RelieveThread(VirtualStation.Dispenser, result);
        }

        /// <summary>Copies channels 1-4 as channels 5-8, changed by the given edit.</summary>
        private static void AddBChannels(XDocument doc, Action<XElement> edit)
        {
            // ToList snapshots the channels so that adding copies does not change the sequence
            // being looped over.
            foreach (XElement channel in doc.Descendants("Channel").ToList())
            {
                XElement b = new XElement(channel);
                // Channel 2, for example, becomes channel 6.
                b.Element("ChannelId").Value = ((int)channel.Element("ChannelId") + 4).ToString();
                edit(b);
                // Each copy goes under the same parent as its source channel.
                channel.Parent.Add(b);
            }
        }

        private static void Run(Action<string> body, string arg = null)
        {
            VirtualStation.Run(new InDomain(body, arg).Invoke);
        }

        /// <summary>A step with its argument, run in the station's domain; failures come back as text.</summary>
        [Serializable]
        private class InDomain
        {
            private readonly Action<string> body;
            private readonly string arg;

            public InDomain(Action<string> body, string arg)
            {
                this.body = body;
                this.arg = arg;
            }

            public void Invoke()
            {
                // Any exception is rethrown as a plain Exception carrying e.ToString(), so its
                // type and stack trace travel as message text.
                try { body(arg); }
                catch (Exception e) { throw new Exception(e.ToString()); }
            }
        }
    }
}
