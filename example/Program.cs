/*
 * The start: does the host's part (a user-data folder with the key file, the optimizer scoring a
 * run) and a strategy's calls (claim its key, one tracked trade from entry to flat against the
 * venue given by GALDALIN_PERPS_BASE). run.sh beside it starts the venue stand-in and this.
 * Arguments: [DryRun|Live] [instrument] [long|short] [entry] [stop] [target].
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.OptimizationFitnesses;

static class Program
{
    /// <summary>
    /// Returns the argument at position i, or dflt when fewer arguments were given, so running with
    /// no arguments trades a long BTCUSD at 60000 with stop 59500 and target 61000.
    /// </summary>
    static string Arg(string[] args, int i, string dflt) { return args.Length > i ? args[i] : dflt; }

    /// <summary>
    /// Parses with the invariant culture so "60000.5" reads the same on any machine locale; text
    /// that is not a number throws FormatException and ends the run.
    /// </summary>
    static double Price(string[] args, int i, string dflt) { return double.Parse(Arg(args, i, dflt), CultureInfo.InvariantCulture); }

    static void Main(string[] args)
    {
        // The mode name is matched ignoring case, so "dryrun" works too; a name that is not in the
        // enum throws ArgumentException.
        var mode = (GaldalinPerpsMode)Enum.Parse(typeof(GaldalinPerpsMode), Arg(args, 0, "Live"), true);
        string instrument = Arg(args, 1, "BTCUSD");
        // Only the exact lower-case text "short" gives a short (-1); anything else, "Short"
        // included, is a long (+1).
        int dir = Arg(args, 2, "long") == "short" ? -1 : 1;
        double entry = Price(args, 3, "60000"), stop = Price(args, 4, "59500"), target = Price(args, 5, "61000");

        // Points the host's user-data folder at a new temp folder named with a GUID's 32 hex
        // digits, before KeyPath is read on the next lines.
        Globals.UserDataDir = Path.Combine(Path.GetTempPath(), "galdalin-example-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.GetDirectoryName(GaldalinPerpsBridge.KeyPath));
        File.WriteAllText(GaldalinPerpsBridge.KeyPath, "example-key");

        Console.WriteLine("== the optimizer scores one run: 180 trades, +12500 / -7500, 4% drawdown");
        // The stub run holds only the figures set here; GrossLoss is negative and -0.04 is a 4
        // percent drawdown, as the stub's own notes define them.
        var run = new StrategyBase();
        run.SystemPerformance.AllTrades.TradesCount = 180;
        run.SystemPerformance.AllTrades.TradesPerformance.GrossProfit = 12500;
        run.SystemPerformance.AllTrades.TradesPerformance.GrossLoss = -7500;
        run.SystemPerformance.AllTrades.TradesPerformance.Percent.Drawdown = -0.04;
        foreach (var fitness in new OptimizationFitness[] { new GALDALINProfitOverDrawdown(), new GALDALINProfitOverDrawdown50() })
        {
            // Moved to SetDefaults first, as the host would, so the fitness sets itself up before
            // it scores and before its Name is printed.
            fitness.SetState(State.SetDefaults);
            fitness.Calculate(run);
            Console.WriteLine(fitness.Name + ": " + fitness.Value.ToString(CultureInfo.InvariantCulture));
        }

        Console.WriteLine("== a strategy mirrors one " + (dir > 0 ? "long" : "short") + " signal on " + instrument);
        // The key names strategy, account and instrument; the fresh token marks this run as the
        // holder, and holder receives whoever has the key when the claim fails.
        string key = GaldalinInstanceGuard.Key("SLM", "Sim101", instrument), token = Guid.NewGuid().ToString(), holder;
        // A key already held means another copy is trading this instrument, so this run prints
        // that holder and stops without trading.
        if (!GaldalinInstanceGuard.TryAcquire(key, token, "example", out holder)) { Console.WriteLine("already running: " + holder); return; }
        Console.WriteLine(GaldalinPerpsBridge.StatusLine("SLM", mode, 0.015, 0.5, 10, ""));
        var bridge = new GaldalinPerpsBridge("SLM");
        // The sizes and leverage are the same ones the status line above printed for it.
        var trade = bridge.Open(instrument, dir, entry, stop, target, DateTime.Now, mode, 0.015, 0.5, 10, "");
        Show(bridge, trade, "Open");
        // At most ten rounds of Service, ending early as soon as the entry leaves the pending or
        // uncertain states.
        for (int i = 0; i < 10 && (trade.State == GaldalinBridgeState.EntryPending || trade.State == GaldalinBridgeState.Uncertain); i++)
            Service(bridge, trade);
        // Only an owned trade gets its stop moved and a close; any other outcome goes straight to
        // releasing the key.
        if (trade.State == GaldalinBridgeState.Owned)
        {
            // With the defaults the new stop is (60000 + 59500) / 2 = 59750, halfway between entry
            // and stop.
            bridge.SetStop(trade, (entry + stop) / 2);
            Show(bridge, trade, "SetStop " + ((entry + stop) / 2).ToString(CultureInfo.InvariantCulture));
            // Two rounds so the stop move is sent and then read back from the venue.
            Service(bridge, trade);
            Service(bridge, trade);
            bridge.RequestClose(trade, "example exit");
            Show(bridge, trade, "RequestClose");
            // Ends once the trade is terminal or the bridge reports a mismatch, or after ten
            // rounds.
            for (int i = 0; i < 10 && !trade.Terminal && trade.State != GaldalinBridgeState.Mismatch; i++)
                Service(bridge, trade);
        }
        GaldalinInstanceGuard.Release(key, token);

        Console.WriteLine("== TextPosition.TopRight shows as \""
            + TypeDescriptor.GetConverter(typeof(TextPosition)).ConvertToString(TextPosition.TopRight) + "\"");
    }

    static void Service(GaldalinPerpsBridge bridge, GaldalinPerpsTrade trade)
    {
        bridge.Service(trade);
        Show(bridge, trade, "Service");
    }

    static void Show(GaldalinPerpsBridge bridge, GaldalinPerpsTrade trade, string step)
    {
        // The bridge works asynchronously; waiting for the trade's last operation makes the
        // drained log and the trade line show its result. LastOp is null before the first
        // operation.
        if (trade.LastOp != null) trade.LastOp.Wait();
        // Hands every log line the bridge has queued to the console.
        bridge.Drain(Console.WriteLine);
        Console.WriteLine(step + ": " + trade.Line());
    }
}
