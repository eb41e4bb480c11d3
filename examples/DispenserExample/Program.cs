// The caller's part with DispenserSDK: open the dispensers of a user-data folder (the licence is
// checked first), do one command, print every event, answer every message with the button it
// offers, close.
// Usage: DispenserExample.exe USERDATA open                      (and list the canisters)
//        DispenserExample.exe USERDATA dispense CODE=amount ...
//        DispenserExample.exe USERDATA AddingColor|Backflow|Purge|Agitation|ExhaustAir ID ...
//        DispenserExample.exe USERDATA register CODE
//        DispenserExample.exe USERDATA localcode
// The dispenser is the folder's default one (null name).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using SollaTra.Driver.Dispensers;

static class Program
{
    static readonly BlockingCollection<EventArgs> received = new BlockingCollection<EventArgs>();
    static int unanswered;

    static int Main(string[] args)
    {
        MaintainType maintaintype = MaintainType.Purge;
        bool maintain = args.Length > 1 && Enum.TryParse(args[1], true, out maintaintype) && !char.IsDigit(args[1][0]);
        if (args.Length < 2 || !(maintain || new[] { "open", "dispense", "register", "localcode" }.Contains(args[1])))
        {
            Console.WriteLine("Usage: DispenserExample.exe USERDATA open | dispense CODE=amount ... | AddingColor|Backflow|Purge|Agitation|ExhaustAir ID ... | register CODE | localcode");
            return 1;
        }

        var sdk = new DispenserSDK();
        sdk.RegResultFeedback += (s, e) => Receive(e, "Licence: " + e.RegResult);
        sdk.DispensersOpened += (s, e) => Receive(e, "Opened: " + Result(e.IsSuccess, e.ErrorCode, e.ErrorText));
        sdk.DispensersClosed += (s, e) => Receive(e, "Closed: " + Result(e.IsSuccess, e.ErrorCode, e.ErrorText));
        sdk.DriverProgress += (s, e) => Receive(e, "Progress " + e.DispenserName + ": " + Components(e.ComponentInfoSet));
        sdk.DispenseDone += (s, e) => Receive(e, "Dispense done: job " + e.DispenserJobId + " on " + e.DispenserName + " "
            + Result(e.IsSuccess, e.ErrorCode, e.ErrorText) + " " + Components(e.ComponentInfoSet));
        sdk.MaintenanceDone += (s, e) => Receive(e, "Maintenance done: " + e.MaintainType + " on " + e.DispenserName + " canisters "
            + string.Join(",", e.CanisterIds ?? new int[0]) + " " + Result(e.IsSuccess, e.ErrorCode, e.ErrorText));
        sdk.MessageFeedback += (s, e) =>
        {
            Receive(e, "Message (" + e.MessageType + ", " + e.ButtonType + ") " + e.DispenserName + " " + e.NoticeCode + " " + e.NoticeText);
            if (!e.ShowMessage || e.ButtonType == ButtonTypeEnum.NoButton) return;
            // the offered button, Confirm before Continue before Suspend; answered from another
            // thread a moment later, once the driver waits for it
            var button = new[] { ButtonTypeEnum.Confirm, ButtonTypeEnum.Continue, ButtonTypeEnum.Suspend }.First(b => e.ButtonType.HasFlag(b));
            Interlocked.Increment(ref unanswered);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(200);
                Console.WriteLine("  answer: " + button);
                sdk.AnswerMessage(e.DispenserName, button);
                Interlocked.Decrement(ref unanswered);
            });
        };

        if (args[1] == "localcode")
        {
            Console.WriteLine("Local code: " + sdk.GetLocalCode());
            return 0;
        }
        if (args[1] == "register")
        {
            sdk.RegisterSDK(args.Length > 2 ? args[2] : "");
            return Next<RegResultEventArgs>().RegResult == RegResult.RegSuccess ? 0 : 2;
        }

        sdk.OpenDispensers(args[0]);
        if (Next<RegResultEventArgs>().RegResult != RegResult.RegSuccess || !Next<ResultEventArgs>().IsSuccess) return 2;

        if (args[1] == "open")
        {
            foreach (var c in sdk.GetCanisterSet(null))
                Console.WriteLine("  canister {0} {1} {2} level {3} (min {4}, warn {5}, max {6})",
                    c.CanisterId, c.ComponentCode, c.ComponentName, c.CurrentAmount, c.MinLevel, c.WarnLevel, c.MaxLevel);
        }
        else if (args[1] == "dispense")
        {
            sdk.Dispense(null, args.Skip(2).Select(a => a.Split('='))
                .Select(a => new ComponentInfo { ComponentCode = a[0], TargetAmount = double.Parse(a[1], CultureInfo.InvariantCulture) }).ToList());
            Next<DispenseDoneEventArgs>();
        }
        else
        {
            // a maintenance job may be cut into several: wait until each canister has been reported
            var ids = args.Skip(2).Select(int.Parse).ToArray();
            sdk.Maintain(null, maintaintype, ids);
            var left = ids.ToList();
            do
            {
                var done = Next<MaintenanceDoneEventArgs>();
                if (!done.IsSuccess) break;
                left.RemoveAll(id => done.CanisterIds != null && done.CanisterIds.Contains(id));
            } while (left.Count > 0);
        }

        // a driver still waiting for an answer would not close: answer first
        while (Volatile.Read(ref unanswered) > 0) Thread.Sleep(50);
        Thread.Sleep(200);
        sdk.CloseDispensers();
        Next<ResultEventArgs>();
        return 0;
    }

    static void Receive(EventArgs e, string text)
    {
        Console.WriteLine(text);
        received.Add(e);
    }

    /// <summary>The next event of the given kind (others are only printed), within two minutes.</summary>
    static T Next<T>() where T : EventArgs
    {
        EventArgs e;
        while (received.TryTake(out e, TimeSpan.FromMinutes(2)))
            if (e is T) return (T)e;
        throw new TimeoutException("no " + typeof(T).Name);
    }

    static string Result(bool success, string code, string text)
    {
        return success ? "ok" : "failed " + code + " " + text;
    }

    static string Components(System.Collections.Generic.List<ComponentInfo> components)
    {
        return string.Join(", ", components.Select(c => string.Format(CultureInfo.InvariantCulture, "{0} {1}/{2}", c.ComponentCode, c.ActualAmount, c.TargetAmount)));
    }
}
