using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NinjaTrader.Core;
using NinjaTrader.NinjaScript.AddOns;
using PerpsVenue;
using Xunit;
using Mode = NinjaTrader.NinjaScript.AddOns.GaldalinPerpsMode;
using St = NinjaTrader.NinjaScript.AddOns.GaldalinBridgeState;

// The bridge as a strategy calls it, over HTTP against the venue stand-in. The bridge's coin lock
// and remembered stops are static, so these tests stay in one class and never run in parallel.
// Mono may set up a class's static fields when it compiles a method that reads one, so only test
// bodies read the bridge's fields: its base URL is read from the environment once, after StartVenue.
public class BridgeTests
{
    /// <summary>
    /// Static initializers run in textual order, so seed must stay above venue: StartVenue reads
    /// it, and moving it below would hand the venue a null seed.
    /// </summary>
    static readonly string seed = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
    static readonly Venue venue = StartVenue();
    /// <summary>
    /// The bridge's private static busy set, reached by reflection; Lines waits for it to empty so
    /// that no Submit, SyncStop or CloseNow is still running.
    /// </summary>
    static readonly ConcurrentDictionary<string, byte> busy = (ConcurrentDictionary<string, byte>)typeof(GaldalinPerpsBridge)
        .GetField("busy", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    readonly GaldalinPerpsBridge bridge = new GaldalinPerpsBridge("SLM");
    /// <summary>
    /// NextBar moves this on one minute per call, so the first order of a test is stamped 14:01 and
    /// its client order id carries 202612151401.
    /// </summary>
    DateTime bar = new DateTime(2026, 12, 15, 14, 0, 0);

    static Venue StartVenue()
    {
        var v = new Venue("test-key", seed);
        // Port 0 makes the venue take a free port, and the bridge finds it through this variable.
        Environment.SetEnvironmentVariable("GALDALIN_PERPS_BASE", v.Start(0));
        Globals.UserDataDir = Path.Combine(Path.GetTempPath(), "galdalin-tests-" + Guid.NewGuid().ToString("N"));
        return v;
    }

    public BridgeTests()
    {
        // Reloading drops the positions, orders and remembered idempotency replies, and undoes
        // changes tests make to markets and accounts, such as min_size.
        venue.Load(seed);
        Directory.CreateDirectory(Path.GetDirectoryName(GaldalinPerpsBridge.KeyPath));
        // The venue expects test-key, so the Live tests only pass if the bridge trims the space
        // and newline around the key.
        File.WriteAllText(GaldalinPerpsBridge.KeyPath, " test-key\n");
        // Whatever the bridge remembers per coin is static and would otherwise carry over from the
        // previous test.
        bridge.Forget("BTC");
        bridge.Forget("ETH");
    }

    DateTime NextBar() { return bar = bar.AddMinutes(1); }

    List<string> Lines()
    {
        // Fails the test if background work is still running after 10 seconds; the prefix is
        // removed so the assertions compare only the message.
        Assert.True(SpinWait.SpinUntil(() => busy.IsEmpty, 10000));
        var lines = new List<string>();
        bridge.Drain(lines.Add);
        return lines.Select(l => l.Replace("GALDALIN PERPS [SLM] ", "")).ToList();
    }

    /// <summary>
    /// The default size 0.0157 is sent as 0.015, so the bridge cuts to btc-perp's 3 decimals rather
    /// than rounding up. The leverage of 50 asked for goes out as 20.
    /// </summary>
    void SubmitBtc(Mode mode, double size = 0.0157, string account = "")
    {
        bridge.Submit("BTCUSD", 1, 60000, 59500, 61000, NextBar(), mode, size, 0.5, 50, account);
    }

    /// <summary>
    /// Open returns at once with the work still in flight, so the helper waits for LastOp before it
    /// returns the trade.
    /// </summary>
    GaldalinPerpsTrade OpenBtc(Mode mode, string account = "")
    {
        var t = bridge.Open("BTCUSD", 1, 60000, 59500, 61000, NextBar(), mode, 0.0157, 0.5, 50, account);
        Assert.True(t.LastOp.Wait(10000));
        return t;
    }

    GaldalinPerpsTrade Service(GaldalinPerpsTrade t)
    {
        bridge.Service(t);
        Assert.True(t.LastOp.Wait(10000));
        return t;
    }

    static List<Dictionary<string, object>> Open()
    {
        lock (venue.Gate) return venue.Positions.Where(p => (string)p["status"] == "open").ToList();
    }

    /// <summary>
    /// Single throws unless exactly one stop order is still working, which also checks that no
    /// stray second stop exists.
    /// </summary>
    static Dictionary<string, object> Stop()
    {
        lock (venue.Gate) return venue.Orders.Single(o => (string)o["type"] == "stop_market" && (string)o["status"] == "working");
    }

    [Fact]
    public void StatusLine_describes_the_mode_and_the_key_file()
    {
        Assert.Equal("GALDALIN PERPS [SLM] BRIDGE OFF - this strategy trades its NinjaTrader account as normal",
            GaldalinPerpsBridge.StatusLine("SLM", Mode.Off, 0.015, 0.5, 10, ""));
        Assert.Equal("GALDALIN PERPS [SLM] BRIDGE DRYRUN - 0.015 BTC / 0.5 ETH, leverage 10, account the single active one, "
            + "API key found  (DryRun: it will print the order it would send, and send nothing)",
            GaldalinPerpsBridge.StatusLine("SLM", Mode.DryRun, 0.0150, 0.5, 10, ""));
        string live = GaldalinPerpsBridge.StatusLine("SLM", Mode.Live, 0.015, 0.5, 10, "acct-9");
        Assert.Contains("BRIDGE LIVE - 0.015 BTC / 0.5 ETH, leverage 10, account acct-9, API key found", live);
        Assert.EndsWith("***  LIVE: orders go to MyFundedPerps and NinjaTrader takes NONE  ***", live);

        File.Delete(GaldalinPerpsBridge.KeyPath);
        Assert.Contains("API key MISSING - create " + GaldalinPerpsBridge.KeyPath,
            GaldalinPerpsBridge.StatusLine("SLM", Mode.Live, 0.015, 0.5, 10, ""));
    }

    [Fact]
    public void Submit_dry_run_logs_the_order_and_live_opens_it()
    {
        SubmitBtc(Mode.DryRun);
        var dry = Lines();
        // Each logged level is the chart level plus 10: entry 60000 becomes ~60010, stop 59500
        // becomes 59510 and target 61000 becomes 61010.
        Assert.Equal("DRY RUN galdalin-slm-btc-202612151401-l - LONG 0.015 btc-perp @ ~60010  SL 59510  TP 61010  x20  account acct-1 (evaluation)", dry[0]);
        Assert.Equal("DRY RUN body: {\"client_order_id\":\"galdalin-slm-btc-202612151401-l\",\"account_id\":\"acct-1\",\"market_id\":\"btc-perp\","
            + "\"side\":\"buy\",\"type\":\"market\",\"size\":0.015,\"leverage\":20,\"margin_mode\":\"cross\",\"expected_price\":60010,"
            + "\"stop_loss_price\":59510,\"take_profit_price\":61010}", dry[1]);
        Assert.Empty(Open());

        // Live goes through the same steps as the dry run, so the stop the venue holds is the
        // 59510 the dry run printed.
        SubmitBtc(Mode.Live);
        Assert.StartsWith("SENT galdalin-slm-btc-202612151402-l - LONG 0.015 btc-perp", Lines()[0]);
        var pos = Open().Single();
        Assert.Equal("long", pos["side"]);
        Assert.Equal(0.015, (double)pos["size"]);
        Assert.Equal(59510.0, Stop()["trigger_price"]);

        // 0.29 * 100 is a hair below 29 in binary floating point.
        bridge.Submit("ETHUSD", 1, 3000, 2950, 3100, NextBar(), Mode.DryRun, 0.015, 0.29, 10, "");
        Assert.Contains(" - LONG 0.29 eth-perp ", Lines()[0]);
    }

    [Fact]
    public void Submit_skips_what_it_cannot_send()
    {
        bridge.Submit("ES 03-27", 1, 60000, 59500, 61000, NextBar(), Mode.Live, 0.015, 0.5, 10, "");
        Assert.Equal("skipped - ES 03-27 is not a BTC or ETH chart", Lines().Single());
        bridge.Submit("BTCUSD", 1, 60000, 60000, 61000, NextBar(), Mode.Live, 0.015, 0.5, 10, "");
        Assert.StartsWith("skipped - unusable levels", Lines().Single());
        SubmitBtc(Mode.Live, 0.0004);
        Assert.Equal("size 0.0004 rounds to zero at 3 decimals on btc-perp", Lines().Single());
        // Markets[0] is btc-perp, as the messages show; raising its minimum makes the 0.005 order
        // fail the bridge's own check.
        lock (venue.Gate) venue.Markets[0]["min_size"] = 0.01;
        SubmitBtc(Mode.Live, 0.005);
        Assert.EndsWith(" - size 0.005 is below this market's minimum 0.01", Lines().Single());
        lock (venue.Gate) venue.Markets[0]["min_notional"] = 1000;
        SubmitBtc(Mode.Live);
        // The order value is 0.015 × 60010 = 900.15, which is under the new 1000 minimum.
        Assert.EndsWith(" - order value $900.15 is below this market's minimum $1000", Lines().Single());

        // An ETH short placed directly on the venue, so the bridge refuses to add a long to the
        // same market.
        lock (venue.Gate) venue.Positions.Add(new Dictionary<string, object> { { "id", "pos-x" }, { "account_id", "acct-1" },
            { "market_id", "eth-perp" }, { "status", "open" }, { "side", "short" }, { "size", 0.5 }, { "entry_price", 3000.0 } });
        bridge.Submit("ETHUSD", 1, 3000, 2950, 3100, NextBar(), Mode.Live, 0.015, 0.5, 10, "");
        Assert.EndsWith(" - already short 0.5 on eth-perp", Lines().Single());

        lock (venue.Gate) venue.Accounts.Add(new Dictionary<string, object> { { "id", "acct-2" }, { "status", "active" } });
        SubmitBtc(Mode.Live);
        Assert.Equal("more than one active account (acct-1, acct-2) - set 'account id' in the strategy", Lines().Single());

        File.Delete(GaldalinPerpsBridge.KeyPath);
        // Naming acct-1 gets past the two-account check, so the missing key is what stops the
        // order; the only open position left is still the hand-made ETH one.
        SubmitBtc(Mode.Live, 0.015, "acct-1");
        Assert.StartsWith("no API key - create " + GaldalinPerpsBridge.KeyPath, Lines().Single());
        Assert.Single(Open());
    }

    [Fact]
    public void SyncStop_tightens_the_venue_stop_and_Forget_lets_a_stop_through_again()
    {
        SubmitBtc(Mode.Live);
        Lines();
        // For a long, a chart stop of 59800 is higher than the venue's 59510, so the venue's stop
        // is raised to 59800 + 10 = 59810.
        bridge.SyncStop("BTCUSD", 1, 60000, 59800, Mode.Live, "");
        Assert.Equal("STOP MOVED - stop 59510 -> 59810 on btc-perp (chart 59800)", Lines().Single());
        Assert.Equal(59810.0, Stop()["trigger_price"]);

        // 59700 would loosen a long's stop below the 59810 already sent, so nothing goes out.
        bridge.SyncStop("BTCUSD", 1, 60000, 59700, Mode.Live, "");
        Assert.Empty(Lines());
        Assert.Equal(59810.0, Stop()["trigger_price"]);

        // The venue's stop is lowered behind the bridge's back. The bridge still remembers 59810,
        // so 59700 is held back until Forget clears that memory.
        lock (venue.Gate) Stop()["trigger_price"] = 59510.0;
        bridge.SyncStop("BTCUSD", 1, 60000, 59700, Mode.Live, "");
        Assert.Empty(Lines());
        Assert.Equal(59510.0, Stop()["trigger_price"]);
        bridge.Forget("BTCUSD");
        bridge.SyncStop("BTCUSD", 1, 60000, 59700, Mode.Live, "");
        Assert.Equal("STOP MOVED - stop 59510 -> 59710 on btc-perp (chart 59700)", Lines().Single());
    }

    [Fact]
    public void CloseNow_closes_the_open_position()
    {
        SubmitBtc(Mode.Live);
        Lines();
        bridge.CloseNow("BTCUSD", "session end", Mode.Live, "");
        Assert.Equal("CLOSED - CLOSE long 0.015 btc-perp - session end", Lines().Single());
        Assert.Empty(Open());
        lock (venue.Gate) Assert.DoesNotContain(venue.Orders, o => (string)o["status"] == "working");

        // With the position already closed, a second close finds nothing to close and says so.
        bridge.CloseNow("BTCUSD", "session end", Mode.Live, "");
        Assert.Equal("no open BTC position to close (session end)", Lines().Single());
    }

    [Fact]
    public void Open_owns_the_position_it_opened()
    {
        var t = OpenBtc(Mode.Live);
        Assert.Equal(St.Owned, t.State);
        Assert.Equal(Open().Single()["id"], t.PositionId);
        Assert.Equal("order.position_id", t.OwnershipBasis);
        Assert.Equal(60010, t.PerpEntry);

        // A second Open on a market that already holds this trade's position is skipped rather
        // than sent.
        var second = OpenBtc(Mode.Live);
        Assert.Equal(St.Skipped, second.State);
        Assert.StartsWith("market already holds position " + t.PositionId, second.Note);
        Assert.Single(Open());
    }

    [Fact]
    public void Open_ends_dry_run_or_rejected_without_a_position()
    {
        var dry = OpenBtc(Mode.DryRun);
        Assert.Equal(St.DryRun, dry.State);
        Assert.StartsWith("DRY RUN - would send {\"client_order_id\":\"" + dry.Cid + "\"", dry.Note);
        var eth = bridge.Open("ETHUSD", 1, 3000, 2950, 3100, NextBar(), Mode.DryRun, 0.015, 0.29, 10, "");
        Assert.True(eth.LastOp.Wait(10000));
        Assert.Contains("\"size\":0.29,", eth.Note);

        lock (venue.Gate) venue.Accounts.Add(new Dictionary<string, object> { { "id", "acct-s" }, { "status", "suspended" } });
        var rejected = OpenBtc(Mode.Live, "acct-s");
        Assert.Equal(St.Rejected, rejected.State);
        Assert.StartsWith("entry REJECTED 422: ", rejected.Note);
        Assert.Empty(Open());
    }

    [Fact]
    public void Open_resends_the_same_request_after_an_unclear_answer()
    {
        int posts = 0;
        var realSend = GaldalinPerpsBridge.Send;
        // Passes every call through to the real sender, but turns only the first POST /orders
        // reply into a 502 after the venue has already filled the order; posts++ == 0 is true only
        // that first time.
        GaldalinPerpsBridge.Send = async (method, path, body, key, idem) =>
        {
            var reply = await realSend(method, path, body, key, idem);
            return path == "/orders" && posts++ == 0 ? new GaldalinPerpsBridge.Reply { Code = 502 } : reply;
        };
        try
        {
            var t = OpenBtc(Mode.Live);
            Assert.Equal(St.Uncertain, t.State);
            // Service resends with the same idempotency key, so the venue answers from its stored
            // reply, and the trade ends owned with one position rather than two.
            Assert.Equal(St.Owned, Service(t).State);
        }
        finally { GaldalinPerpsBridge.Send = realSend; }
        Assert.Equal(2, posts);
        Assert.Single(Open());
        lock (venue.Gate) Assert.Single(venue.Positions);
    }

    [Fact]
    public void SetStop_moves_the_owned_stop_and_Service_confirms_it()
    {
        var t = OpenBtc(Mode.Live);
        // ConfirmedStop is in chart terms, 59500, while the venue's order sits at 59510.
        Assert.Equal(59500, Service(t).ConfirmedStop);
        bridge.SetStop(t, 59800);
        // The looser 59600 that follows 59800 does not undo it: the venue ends at 59810, and the
        // confirmed stop is 59800.
        bridge.SetStop(t, 59600);
        Assert.Equal("stop move sent - confirmed when read back", Service(t).Note);
        Assert.Equal(59810.0, Stop()["trigger_price"]);
        Assert.Equal(59800, Service(t).ConfirmedStop);
        Assert.Equal("stop confirmed at 59810", t.Note);
    }

    [Fact]
    public void RequestClose_ends_flat_and_venue_changes_are_followed()
    {
        var t = OpenBtc(Mode.Live);
        bridge.RequestClose(t, "target hit");
        Assert.Equal(St.ExitPending, t.State);
        Assert.Equal("close accepted - waiting for the venue to show flat", Service(t).Note);
        Assert.Empty(Open());
        Assert.Equal(St.Flat, Service(t).State);
        Assert.EndsWith("closed (target hit)", t.Note);

        var stopped = OpenBtc(Mode.Live);
        // Closing the position directly on the venue, as a stop or target filling there would,
        // leaves the bridge to find it flat on its own.
        lock (venue.Gate) Open().Single()["status"] = "closed";
        Assert.Equal(St.Flat, Service(stopped).State);
        Assert.EndsWith("(its own stop / target)", stopped.Note);

        var flipped = OpenBtc(Mode.Live);
        // A position that turns short under a long trade no longer matches what the bridge opened,
        // so Service reports a mismatch.
        lock (venue.Gate) Open().Single()["side"] = "short";
        Assert.Equal(St.Mismatch, Service(flipped).State);
    }
}
