/*
 * Checks that dispenser D1 starts and dispenses over a serial port and over the network. Each
 * protocol runs in a serializable step inside its own domain. The step starts a virtual dispenser,
 * points the copied .CCA at it, answers the put-can and move-can prompts in order, and checks the
 * dispensed amount and the saved level.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Devices;
using SollaTra.ColorExpert.Driver.Model;
using SollaTra.ColorExpert.LanguageKeys;
using Xunit;

namespace SollaTra.Driver.Tests
{
    public class WiredDispenserTests
    {
        [Theory]
        [InlineData("SerialPort")]
        [InlineData("WifiPort")]
        public void DispenserOnAWireStartsAndDispenses(string protocol)
        {
            VirtualStation.Run(new WireSteps { Protocol = protocol }.Run);
        }

        /// <summary>
        /// Serializable so that its Run delegate can cross into the station's own application
        /// domain.
        /// </summary>
        [Serializable]
        private class WireSteps
        {
            public string Protocol;

            public void Run()
            {
                // a network dispenser is reached on port 8899 of the host in PortCode
                using (Dispenser dispenser = new Dispenser("SingleSequenceDispense", Protocol == "WifiPort" ? 8899 : 0))
                {
                    // A serial dispenser is reached through the pseudo-terminal it opens.
                    string portcode = Protocol == "WifiPort" ? "127.0.0.1" : dispenser.OpenPty();
                    VirtualStation station = new VirtualStation(cca =>
                    {
                        cca.Root.Element("Dispenser").SetElementValue("Protocol", Protocol);
                        cca.Root.Element("Dispenser").SetElementValue("PortCode", portcode);
                    });
                    // the can is placed 4 s after the prompt: the link is idle meanwhile
                    DispenseJobsTests.Configure(station, "DisplayPutOrMoveDialog", "1");
                    DispenseJob job = VirtualStation.DispenseJob("Y01", 1.5, "R01", 12.25);
                    station.Dispatch.AddDispenseJob(job);
                    DispenseJobsTests.NextNotice(station, DriverMessageKeys.PleasePutCan);
                    Thread.Sleep(4000);
                    DispenseJobsTests.Answer(station, 1);
                    // The job is reported done before the move-can prompt, so the prompt is
                    // awaited only after this.
                    DriverJobDoneEventArgs done = station.NextJobDone();
                    Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorMessage);
                    DispenseJobsTests.NextNotice(station, DriverMessageKeys.MoveGoCan);
                    DispenseJobsTests.Answer(station, 1);
                    // The last argument is the number of decimal places compared.
                    Assert.Equal(12.25, job.SubJobs[0].ColorIngredients.Single(i => i.ComponentCode == "R01").DispensedAmount, 3);
                    Assert.Equal(987.75, station.SavedLevels()[2], 3);
                }
            }
        }
    }
}
