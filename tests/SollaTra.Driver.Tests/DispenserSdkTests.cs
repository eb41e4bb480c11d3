/*
 * Drives the public DispenserSDK the way a caller would. Station subscribes to each SDK event and
 * queues all of them in one BlockingCollection, and Next<T> takes from it until an event of the
 * wanted type arrives, discarding the others on the way. Station.Opened must come before any
 * dispensing: it opens the dispensers on a copied sample, then requires first a successful
 * registration result and then a successful open result. Each test runs its body through
 * VirtualStation.Run or RunApart, then checks the reported events and the canister levels, which
 * start at 1000.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SollaTra.Driver.Dispensers;
using Xunit;

namespace SollaTra.Driver.Tests
{
    /// <summary>
    /// The driver as a caller starts it: DispenserSDK on a copy of the sample, each test in a
    /// program-like domain of its own (the licence dates its trial by SollaTra.Driver.dll there).
    /// </summary>
    public class DispenserSdkTests
    {
        /// <summary>DispenserSDK with the events it reports, in order.</summary>
        private class Station
        {
            public readonly DispenserSDK Sdk = new DispenserSDK();
            /// <summary>
            /// A single queue keeps the events in arrival order, across all kinds.
            /// </summary>
            private readonly BlockingCollection<EventArgs> events = new BlockingCollection<EventArgs>();

            public Station()
            {
                Sdk.RegResultFeedback += (s, e) => events.Add(e);
                Sdk.DispensersOpened += (s, e) => events.Add(e);
                Sdk.DispensersClosed += (s, e) => events.Add(e);
                Sdk.DispenseDone += (s, e) => events.Add(e);
                Sdk.MaintenanceDone += (s, e) => events.Add(e);
                Sdk.MessageFeedback += (s, e) => events.Add(e);
                Sdk.DriverProgress += (s, e) => events.Add(e);
            }

            /// <summary>The next event of the given kind, within a minute.</summary>
            public T Next<T>() where T : EventArgs
            {
                EventArgs e;
                while (events.TryTake(out e, 60000)) if (e is T) return (T)e;
                throw new TimeoutException("no " + typeof(T).Name);
            }

            /// <summary>Opens the dispensers on a copy of the sample: the licence passes, then they initialise.</summary>
            public static Station Opened(Action<XDocument> editCca = null)
            {
                Station station = new Station();
                station.Sdk.OpenDispensers(VirtualStation.CopySample(editCca));
                // The registration result is expected before the open result, in this order.
                Assert.Equal(RegResult.RegSuccess, station.Next<RegResultEventArgs>().RegResult);
                ResultEventArgs opened = station.Next<ResultEventArgs>();
                Assert.True(opened.IsSuccess, opened.ErrorCode + " " + opened.ErrorText);
                return station;
            }
        }

        [Fact]
        public void OpenGrantsTheTrialAndInitialisesTheDispensers()
        {
            VirtualStation.Run(OpenListAndClose);
        }

        private static void OpenListAndClose()
        {
            Station station = Station.Opened();
            List<CanisterModel> canisters = station.Sdk.GetCanisterSet(VirtualStation.Dispenser);
            // The sample holds four canisters, in this order of ids 1 to 4.
            Assert.Equal(new[] { "Y01", "R01", "B01", "W01" }, canisters.Select(c => c.ComponentCode));
            Assert.All(canisters, c => Assert.Equal(1000, c.CurrentAmount));
            station.Sdk.CloseDispensers();
            Assert.True(station.Next<ResultEventArgs>().IsSuccess);
        }

        [Fact]
        public void DispenseComesBackWithItsActualAmounts()
        {
            VirtualStation.Run(Dispense);
        }

        private static void Dispense()
        {
            Station station = Station.Opened();
            station.Sdk.Dispense(VirtualStation.Dispenser, new List<ComponentInfo>
            {
                new ComponentInfo { ComponentCode = "Y01", TargetAmount = 1.5 },
                new ComponentInfo { ComponentCode = "R01", TargetAmount = 12.25 }
            });
            DispenseDoneEventArgs done = station.Next<DispenseDoneEventArgs>();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorText);
            Assert.Equal(VirtualStation.Dispenser, done.DispenserName);
            Assert.True(done.DispenserJobId > 0);
            var actual = done.ComponentInfoSet.ToDictionary(c => c.ComponentCode, c => c.ActualAmount);
            Assert.Equal(1.5, actual["Y01"], 3);
            Assert.Equal(12.25, actual["R01"], 3);
            // Index 1 is R01's canister: 1000 - 12.25 = 987.75.
            Assert.Equal(987.75, station.Sdk.GetCanisterSet(VirtualStation.Dispenser)[1].CurrentAmount, 3);
        }

        [Fact]
        public void PurgeComesBackAsMaintenanceDoneForItsCanisters()
        {
            VirtualStation.Run(Purge);
        }

        private static void Purge()
        {
            // purging on (the sample has it off): 0.3 of each canister by default
            Station station = Station.Opened(cca => cca.Root.Element("Dispenser").Add(new XElement("Purge", 1)));
            // Only canisters 2 and 4 are purged.
            station.Sdk.Maintain(VirtualStation.Dispenser, MaintainType.Purge, 2, 4);
            MaintenanceDoneEventArgs done = station.Next<MaintenanceDoneEventArgs>();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorText);
            Assert.Equal(MaintainType.Purge, done.MaintainType);
            Assert.Equal(new[] { 2, 4 }, done.CanisterIds);
            // Each purged canister loses the default 0.3: 1000 - 0.3 = 999.7; canisters 1 and 3
            // stay at 1000.
            Assert.Equal(new[] { 1000, 999.7, 1000, 999.7 }, station.Sdk.GetCanisterSet(VirtualStation.Dispenser).Select(c => c.CurrentAmount));
        }

        [Fact]
        public void ContinueOnARetryMessageDispensesWhatIsStillOwed()
        {
            VirtualStation.RunApart(RetryAnswered);
        }

        private static void RetryAnswered()
        {
            // E13 may be retried on this simultaneous dispenser
            Station station = Station.Opened(cca =>
            {
                cca.Descendants("DispenserType").Single().Value = "SingleSimultDispense";
                cca.Root.Element("ReTryError").Add(new XElement("Error", "E13"));
            });
            station.Sdk.Dispense(VirtualStation.Dispenser, new List<ComponentInfo>
            {
                new ComponentInfo { ComponentCode = "Y01", TargetAmount = 10 },
                new ComponentInfo { ComponentCode = "R01", TargetAmount = 45 }
            });
            // 45 ml of R01 come in three steps a second apart; the error comes after the first
            while (station.Next<DriverProgressEventArgs>().ComponentInfoSet.Single(c => c.ComponentCode == "R01").ActualAmount <= 0) { }
            VirtualStation.InjectError("EVA13");
            MessageFeedbackEventArgs message = station.Next<MessageFeedbackEventArgs>();
            Assert.Equal("E13", message.NoticeCode);
            // A retryable error offers both Continue and Suspend.
            Assert.Equal(ButtonTypeEnum.Continue | ButtonTypeEnum.Suspend, message.ButtonType);
            // The failed done event follows the message.
            Assert.False(station.Next<DispenseDoneEventArgs>().IsSuccess);

            station.Sdk.AnswerMessage(VirtualStation.Dispenser, ButtonTypeEnum.Continue);
            DispenseDoneEventArgs done = station.Next<DispenseDoneEventArgs>();
            Assert.True(done.IsSuccess, done.ErrorCode + " " + done.ErrorText);
            // The second done event covers only what was still owed of R01, 25 ml, dispensed in
            // full.
            Assert.Equal(new[] { "R01:25:25" }, done.ComponentInfoSet.Select(c => c.ComponentCode + ":" + c.TargetAmount + ":" + c.ActualAmount));
            // Over both runs the full targets went out: Y01 1000 - 10, R01 1000 - 45.
            Assert.Equal(new[] { 990, 955.0 }, station.Sdk.GetCanisterSet(VirtualStation.Dispenser).Take(2).Select(c => c.CurrentAmount));
        }

        [Fact]
        public void MalformedRegistrationCodeIsRefused()
        {
            VirtualStation.Run(RegisterMalformed);
        }

        private static void RegisterMalformed()
        {
            Station station = new Station();
            // No dispensers are opened here; the code "1234" alone is refused.
            station.Sdk.RegisterSDK("1234");
            Assert.Equal(RegResult.RegFailed, station.Next<RegResultEventArgs>().RegResult);
        }
    }
}
