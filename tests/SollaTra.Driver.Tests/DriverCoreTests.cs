using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class DriverCoreTests
    {
        [Fact]
        public void VirtualDispenserStartsAndDispensesThroughJobDispatch()
        {
            VirtualStation.Run(DispenseTwoColorantsAndRefuseAnUnknownOne);
        }

        private static void DispenseTwoColorantsAndRefuseAnUnknownOne()
        {
            VirtualStation station = new VirtualStation();
            DispenseJob job = VirtualStation.DispenseJob("Y01", 1.5, "R01", 12.25);
            station.Dispatch.AddDispenseJob(job);
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
            var dispensed = job.SubJobs.SelectMany(s => s.ColorIngredients).ToDictionary(i => i.ComponentCode, i => i.DispensedAmount);
            Assert.Equal(1.5, dispensed["Y01"], 3);
            Assert.Equal(12.25, dispensed["R01"], 3);
            var levels = station.SavedLevels();
            Assert.Equal(998.5, levels[1], 3);
            Assert.Equal(987.75, levels[2], 3);
            Assert.Equal(1000, levels[3], 3);

            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("ZZZ", 1.0));
            done = station.NextJobDone();
            Assert.False(done.IsSuccess);
            Assert.Equal(987.75, station.SavedLevels()[2], 3);
            station.Release();
        }
    }
}
