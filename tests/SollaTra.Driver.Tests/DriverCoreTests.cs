/*
 * Drives a virtual dispenser end to end through its JobDispatch. One test dispenses two colorants,
 * checks the dispensed amounts and the saved levels, and then sends a colorant that has no
 * canister, which must be refused without touching any level. The other test writes a one-key
 * dictionary for the language the station is given and checks that a refusal message comes back in
 * it with its placeholder filled. Each test body is handed to VirtualStation.Run and waits on
 * NextJobDone for the job's outcome.
 */
using System.IO;
using System.Linq;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using SollaTra.Common.Language.Business;
using SollaTra.Common.Language.Model;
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
            // Levels start at 1000 in these asserts: 1000 − 1.5 = 998.5 for canister 1 (Y01), 1000
            // − 12.25 = 987.75 for canister 2 (R01), and canister 3 is untouched.
            Assert.Equal(998.5, levels[1], 3);
            Assert.Equal(987.75, levels[2], 3);
            Assert.Equal(1000, levels[3], 3);

            station.Dispatch.AddDispenseJob(VirtualStation.DispenseJob("ZZZ", 1.0));
            done = station.NextJobDone();
            Assert.False(done.IsSuccess);
            // The refused ZZZ job must leave the levels as they were, so canister 2 still reads
            // 987.75.
            Assert.Equal(987.75, station.SavedLevels()[2], 3);
            station.Release();
        }

        [Fact]
        public void DriverMessagesComeInTheLanguageJobDispatchWasGiven()
        {
            VirtualStation.Run(UnknownDispenserRefusedInTheGivenLanguage);
        }

        private static void UnknownDispenserRefusedInTheGivenLanguage()
        {
            VirtualStation station = new VirtualStation(prepare: s =>
            {
                // The dictionary is built and saved inside the prepare callback, using the
                // station's DataPath, so the nl-NL.xml file is in place for the nl-NL language the
                // station is given.
                LanguageProject project = new LanguageProject(LanguageExtensions.CreateLanguage("nl-NL", "Arial"));
                project.CreateModule("Driver");
                project.CreateDictKey("Driver", new LanguageValueModel { Key = DriverValidKeys.DispenserNotInit, Value = "Doseerapparaat {0} is niet gestart" });
                Directory.CreateDirectory(Path.Combine(s.DataPath, "Language"));
                project.XDocumentCurrent.Save(Path.Combine(s.DataPath, "Language", "nl-NL.xml"));
            }, language: "nl-NL");
            DispenseJob job = VirtualStation.DispenseJob("Y01", 1.0);
            job.DispenserCode = "D9";
            station.Dispatch.AddDispenseJob(job);
            DriverJobDoneEventArgs done = station.NextJobDone();
            Assert.Equal(DriverValidKeys.DispenserNotInit, done.ErrorCode);
            // The stored value's {0} is filled with the job's dispenser code, D9.
            Assert.Equal("Doseerapparaat D9 is niet gestart", done.ErrorMessage);
        }
    }
}
