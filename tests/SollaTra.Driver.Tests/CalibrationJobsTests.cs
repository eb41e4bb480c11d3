/*
 * Drives calibration, single-debug and parameter jobs through a simulated dispensing station and
 * checks what each job writes back into its own object. Every test passes its body to
 * VirtualStation.Run, which builds a new station. Jobs are queued on Dispatch, and NextJobDone
 * returns each finished result for MaintenanceJobsTests.Succeeded to check against the job type.
 * The parameter tests write with one job and read back with a second, so the two jobs must run in
 * that order.
 */
using System.Collections.Generic;
using System.Linq;
using SollaTra.ColorExpert.Driver.Common;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class CalibrationJobsTests
    {
        [Fact]
        public void CalibrationAndVerificationReturnTheirStepsPerCanister()
        {
            VirtualStation.Run(Calibrate);
        }

        private static void Calibrate()
        {
            VirtualStation station = new VirtualStation();
            // the sample's pumps move 0.001 ml a step
            foreach (JobType type in new[] { JobType.Calibrating, JobType.Verifying, JobType.PerPutOut })
            {
                var job = new CalibratorJob { DispenserCode = VirtualStation.Dispenser, JobType = type, CanisterId = 3, PreferredAmount = 12.5, IsFirstJob = true, IsLastJob = true };
                station.Dispatch.AddCalibratingJob(job);
                MaintenanceJobsTests.Succeeded(station.NextJobDone(), type);
                // At 0.001 ml a step, 12.5 ml is 12500 steps. Canister 3 runs on channel 3 in this
                // sample, for all three job types.
                Assert.Equal(new[] { 3, 12500 }, new[] { job.ChannelId, job.RequenstStep });
            }

            foreach (JobType type in new[] { JobType.Calibrating, JobType.Verifying })
            {
                var multi = new MultiCalibratorJob
                {
                    DispenserCode = VirtualStation.Dispenser, JobType = type, IsFirstJob = true, IsLastJob = true,
                    CalParamDict = new Dictionary<int, CalParam> { { 1, new CalParam { CanisterId = 2, PreferredAmount = 2 } }, { 2, new CalParam { CanisterId = 4, PreferredAmount = 0.5 } } }
                };
                station.Dispatch.AddCalibratingJob(multi);
                MaintenanceJobsTests.Succeeded(station.NextJobDone(), type);
                // Each entry gets its own channel and step count: 2 ml is 2000 steps on channel 2,
                // and 0.5 ml is 500 steps on channel 4, listed in the dictionary's order.
                Assert.Equal(new[] { "2:2000", "4:500" }, multi.CalParamDict.Values.Select(p => p.ChannelId + ":" + p.RequenstStep));
            }
            // calibrating leaves the levels to the caller
            Assert.All(station.SavedLevels().Values, level => Assert.Equal(1000, level));
        }

        [Fact]
        public void SingleDebugActionsRunAndAnUnknownCanisterIsRefused()
        {
            VirtualStation.Run(Debug);
        }

        private static void Debug()
        {
            VirtualStation station = new VirtualStation();
            // Every value of the DebugType enum runs once on canister 2 and must succeed, so any
            // value added to the enum joins this test.
            foreach (DebugType type in System.Enum.GetValues(typeof(DebugType)))
            {
                station.Dispatch.AddSingleDebugJob(new SingleDebugJob { DispenserCode = VirtualStation.Dispenser, JobType = JobType.SingleDebug, DebugType = type, CanisterId = 2, UpSpeed = 5, UpSetp = 100, DownSpeed = 5, DownStep = 100 });
                MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.SingleDebug);
            }
            // Canister 9 is expected to be refused with DebugDispenserError, not run.
            station.Dispatch.AddSingleDebugJob(new SingleDebugJob { DispenserCode = VirtualStation.Dispenser, JobType = JobType.SingleDebug, DebugType = DebugType.CanisterToPosition, CanisterId = 9 });
            var refused = station.NextJobDone();
            Assert.False(refused.IsSuccess);
            Assert.Equal(DriverExceptionKeys.DebugDispenserError, refused.ErrorCode);
            station.Release();
        }

        [Fact]
        public void DispenserParametersWrittenAreReadBack()
        {
            VirtualStation.Run(Parameters);
        }

        private static void Parameters()
        {
            VirtualStation station = new VirtualStation();
            // Only ValveOpenSpeed and CleanNumber are given. The read-back below expects
            // CleanSpeed, which was left unset, to be 0.
            var write = new DriverParamJob { DispenserCode = VirtualStation.Dispenser, JobType = JobType.WriteDriverParam, SequenceParams = new SequenceDriverParams { ValveOpenSpeed = 12, CleanNumber = 300 } };
            station.Dispatch.AddDriverParamJob(write);
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.WriteDriverParam);
            // A successful parameter write is followed by a notice asking for the dispenser to be
            // restarted.
            Assert.Equal(DriverMessageKeys.ReStartDispenserMachine, MaintenanceJobsTests.Notice(station).NoticeCode);

            // The read job carries no SequenceParams, and the test expects the read to fill them
            // in.
            var read = new DriverParamJob { DispenserCode = VirtualStation.Dispenser, JobType = JobType.ReadDriverParam };
            station.Dispatch.AddDriverParamJob(read);
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.ReadDriverParam);
            Assert.Equal(new[] { 12, 300, 0 }, new[] { read.SequenceParams.ValveOpenSpeed, read.SequenceParams.CleanNumber, read.SequenceParams.CleanSpeed });
        }

        [Fact]
        public void SimultDispenserParameterBlockWrittenIsReadBack()
        {
            VirtualStation.Run(SimultParameters);
        }

        private static void SimultParameters()
        {
            // This station is set up as a SingleSimultDispense dispenser. Its parameters are
            // written as a raw block in a WP command, with an empty SimultParams.
            VirtualStation station = new VirtualStation(MaintenanceJobsTests.Cca("Dispenser", "DispenserType", "SingleSimultDispense"));
            // channels 1-4 enabled, back-flow off, stir 3 every 120, back-flow enabled on positions 1 and 3
            string block = "039" + "16" + "0000000F" + "0004" + "3120" + "4834005011060" + "00000005";
            var write = new DriverParamJob { DispenserCode = VirtualStation.Dispenser, JobType = JobType.WriteDriverParam, SimultParams = new SimultDriverParams(), SimultDriverCmd = CmdDefine.BuildVirtualCmd("WP" + block) };
            station.Dispatch.AddDriverParamJob(write);
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.WriteDriverParam);

            var read = new DriverParamJob { DispenserCode = VirtualStation.Dispenser, JobType = JobType.ReadDriverParam };
            station.Dispatch.AddDriverParamJob(read);
            MaintenanceJobsTests.Succeeded(station.NextJobDone(), JobType.ReadDriverParam);
            // The read-back values match the block written: back-flow off, stir time 3, stir
            // interval 120.
            Assert.Equal(new[] { 0, 3, 120 }, new[] { read.SimultParams.BackFlowEnabled, read.SimultParams.StirTime, read.SimultParams.StirInterval });
            // Sorted by PosId: positions 1 to 4 are enabled, back-flow is on only at 1 and 3, and
            // position 5 has neither.
            Assert.Equal(new[] { "1:1", "1:0", "1:1", "1:0", "0:0" }, read.SimultParams.PumpParams.OrderBy(p => p.PosId).Take(5).Select(p => p.ChannelEnabled + ":" + p.BackFlowEnabled));
        }
    }
}
