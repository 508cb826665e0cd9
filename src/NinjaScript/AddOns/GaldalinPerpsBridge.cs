/*
 * Relays a chart strategy's BTC or ETH entries to a perpetual-futures venue over HTTP, then
 * follows the position it opened. It offers two styles of use. The first is fire-and-forget:
 * Submit, SyncStop and CloseNow. The second is a tracked trade object: Open returns it, SetStop
 * and RequestClose record intent on it, and Service advances it one venue operation per call. All
 * venue work runs on thread-pool tasks, and a static per-coin busy set allows only one operation
 * per coin at a time across every bridge instance. Outcomes come back as text lines in a queue
 * that the strategy thread empties with Drain, and venue replies are read by a small built-in JSON
 * parser into dictionaries, lists, doubles, bools and strings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace NinjaTrader.NinjaScript.AddOns
{
    /// <summary>
    /// Mirrors an enabled strategy signal onto a MyFundedPerps account. Venue calls run off the
    /// strategy thread. Their outcomes are queued, and the caller drains them with Drain.
    /// </summary>
    public sealed class GaldalinPerpsBridge
    {
        public const string Version = "1.04";

        /// <summary>
        /// Status code and body of one venue call as produced by Send; Text starts empty so callers
        /// can take its Length without a null check.
        /// </summary>
        public sealed class Reply
        {
            public int Code;
            public string Text = "";
        }

        /// <summary>
        /// One client serves every instance and call; the 15-second timeout makes a hung request
        /// throw, which the task wrappers turn into a logged failure or an Uncertain trade state.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        /// <summary>
        /// Keys are "BTC" or "ETH"; a present key means a venue operation for that coin is running.
        /// Because it is static, two bridges for different products still cannot act on the same
        /// coin at once. Every path that adds a key removes it in a finally block.
        /// </summary>
        static readonly ConcurrentDictionary<string, byte> busy = new ConcurrentDictionary<string, byte>();
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Chart stop last sent by Submit or confirmed by the stop sync, per coin; SyncStop returns
        /// early when the incoming stop equals it, so an unchanged stop costs no venue calls.
        /// </summary>
        static readonly ConcurrentDictionary<string, double> lastStop = new ConcurrentDictionary<string, double>();

        // Replaceable transport and key source.
        public static Func<string, string, string, string, string, Task<Reply>> Send = RealSend;
        /// <summary>
        /// The entry paths (Run, OpenOp, Resolve, ManageOp) take the key through this delegate,
        /// while RunSync and RunClose call ReadKey directly; a null key ends the operation with a
        /// log line or note.
        /// </summary>
        public static Func<string> KeySource = ReadKey;

        /// <summary>
        /// Every request path is appended to this base, so paths handed to Send and Get start with
        /// a slash. The environment variable GALDALIN_PERPS_BASE replaces it, read once.
        /// </summary>
        static readonly string Base = Environment.GetEnvironmentVariable("GALDALIN_PERPS_BASE") ?? "https://developers.myfundedperpetuals.com/v1";
        /// <summary>
        /// Used as the log prefix label and, lowercased, inside every client order id.
        /// </summary>
        readonly string product;
        /// <summary>
        /// Filled from background tasks and emptied only by Drain on the caller's thread; it grows
        /// until drained.
        /// </summary>
        readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();

        public GaldalinPerpsBridge(string product) { this.product = product; }

        void Log(string s) { log.Enqueue("GALDALIN PERPS [" + product + "] " + s); }

        /// <summary>
        /// The file sits in a folder under NinjaTrader's user data directory; ReadKey trims its
        /// contents and treats an empty file as no key.
        /// </summary>
        public static string KeyPath
        {
            get { return Path.Combine(NinjaTrader.Core.Globals.UserDataDir, "GALDALIN", "perps_api_key.txt"); }
        }

        /// <summary>
        /// Checks existence only, so an empty key file still reports present here while ReadKey
        /// returns null for it.
        /// </summary>
        public static bool KeyPresent
        {
            get { try { return File.Exists(KeyPath); } catch { return false; } }
        }

        /// <summary>
        /// Sizes print with up to eight decimals in invariant culture, e.g. 0.0150 becomes "0.015";
        /// an empty account id is described as using the single active account, matching the rule
        /// in Account.
        /// </summary>
        public static string StatusLine(string product, GaldalinPerpsMode mode, double sizeBtc,
            double sizeEth, int leverage, string accountId)
        {
            if (mode == GaldalinPerpsMode.Off)
                return "GALDALIN PERPS [" + product + "] BRIDGE OFF - this strategy trades its NinjaTrader account as normal";
            string base_ = "GALDALIN PERPS [" + product + "] BRIDGE " + mode.ToString().ToUpperInvariant()
                + " - " + sizeBtc.ToString("0.########", Inv) + " BTC / " + sizeEth.ToString("0.########", Inv)
                + " ETH, leverage " + leverage + ", account "
                + (string.IsNullOrEmpty(accountId) ? "the single active one" : accountId)
                + ", API key " + (KeyPresent ? "found" : "MISSING - create " + KeyPath);
            if (mode == GaldalinPerpsMode.Live)
                return base_ + "  ***  LIVE: orders go to MyFundedPerps and NinjaTrader takes NONE  ***";
            return base_ + "  (DryRun: it will print the order it would send, and send nothing)";
        }

        /// <summary>
        /// Intended for the strategy thread; prints lines in the order they were queued and keeps
        /// going until the queue is empty, so lines added while draining are printed too.
        /// </summary>
        public void Drain(Action<string> print)
        {
            string s;
            while (log.TryDequeue(out s)) print(s);
        }

        // ------------------------------------------------------------------ strategy entry

        public void Submit(string instrument, int dir, double entry, double stop, double target,
            DateTime barTime, GaldalinPerpsMode mode, double sizeBtc, double sizeEth, int leverage, string accountId)
        {
            // Validation runs on the caller's thread and the order is posted in the background; a
            // zero direction means there is no signal.
            if (mode == GaldalinPerpsMode.Off || dir == 0) return;
            string inst = (instrument ?? "").ToUpperInvariant();
            // BTC is tested first, so an instrument name containing both coins maps to BTC; any
            // other name is logged and skipped.
            string coin = inst.Contains("BTC") ? "BTC" : inst.Contains("ETH") ? "ETH" : null;
            if (coin == null) { Log("skipped - " + instrument + " is not a BTC or ETH chart"); return; }
            // Only the distances are kept, because the levels are rebuilt around the live quote.
            // Example: entry 60000, stop 59500, target 61000 gives sd 500 and td 1000. The
            // absolute values make the distances positive even if a level sits on the wrong side.
            double sd = Math.Abs(entry - stop), td = Math.Abs(target - entry);
            if (entry <= 0 || sd <= 0 || td <= 0)
            { Log("skipped - unusable levels: entry " + entry + " stop " + stop + " target " + target); return; }
            double size = coin == "BTC" ? sizeBtc : sizeEth;
            // Shaped like galdalin-<product>-btc-<bar minute>-l, so the same product, coin, bar
            // and direction always produce the same id, which is also sent as the idempotency key.
            string cid = "galdalin-" + product.ToLowerInvariant() + "-" + coin.ToLowerInvariant() + "-"
                + barTime.ToString("yyyyMMddHHmm", Inv) + "-" + (dir > 0 ? "l" : "s");
            // A signal that meets a running operation for the same coin is dropped, not queued.
            if (!busy.TryAdd(coin, 0)) { Log("skipped " + cid + " - another " + coin + " order is still in flight"); return; }
            // Recorded before the order is sent, so a later SyncStop carrying this same stop does
            // nothing.
            lastStop[coin] = stop;
            // Any exception from Run, including a Get that meets a non-2xx answer, becomes one
            // FAILED line; the finally releases the coin lock whatever the outcome.
            Task.Run(async () =>
            {
                try { await Run(coin, dir, sd, td, size, leverage, accountId, cid, mode); }
                catch (Exception e) { Log("FAILED " + cid + " - " + e.GetType().Name + ": " + e.Message); }
                finally { byte _o; busy.TryRemove(coin, out _o); }
            });
        }

        async Task Run(string coin, int dir, double sd, double td, double size, int leverage,
                       string accountId, string cid, GaldalinPerpsMode mode)
        {
            // Steps run in a fixed order. The key comes first, then the account and market, then
            // the sizing checks and an empty-market check, then a quote, and last the POST. Each
            // step returns early with its own log line.
            string key = KeySource();
            if (key == null) { Log("no API key - create " + KeyPath + " containing only your MyFundedPerps key"); return; }

            // Account and Market log their own reason before returning null, so only the return is
            // needed here.
            var acct = await Account(key, accountId);  if (acct == null) return;
            string acctId = Str(acct, "id");
            var mkt = await Market(key, coin);         if (mkt == null) return;
            string marketId = Str(mkt, "market_id");

            // Round DOWN to the market's size decimals, once the product's floating-point error is
            // rounded off (0.29 * 100 is a hair below 29).
            int dec = (int)Num(mkt, "size_decimals", 3);
            double maxLev = Num(mkt, "max_leverage", 0);
            // Example: size 0.0157 with 3 decimals gives Floor(15.7)/1000 = 0.015. A size below
            // one unit of the last decimal gives zero and is skipped.
            double qty = Math.Floor(Math.Round(size * Math.Pow(10, dec), 9)) / Math.Pow(10, dec);
            if (qty <= 0) { Log("size " + size + " rounds to zero at " + dec + " decimals on " + marketId); return; }
            // A price of zero checks only the minimum size; the minimum order value waits until a
            // quote is known.
            string why = TooSmall(mkt, qty, 0);
            if (why != null) { Log("skipped " + cid + " - " + why); return; }
            // Caps the request at the whole part of the market's max_leverage when the venue
            // reports one, e.g. 20 requested with max 12.5 gives 12, and never goes below 1.
            int lev = maxLev > 0 ? (int)Math.Min(leverage, Math.Floor(maxLev)) : leverage;
            if (lev < 1) lev = 1;

            // Any non-closed position on this market blocks the entry, whatever its side or
            // origin.
            var existing = await OpenPosition(key, acctId, marketId);
            if (existing != null)
            { Log("skipped " + cid + " - already " + Str(existing, "side") + " " + Str(existing, "size") + " on " + marketId); return; }

            // Get throws on a non-2xx answer, so a failed quote request ends in Submit's FAILED
            // line rather than here.
            var quote = Parse(await Get(key, "/markets/" + Uri.EscapeDataString(marketId) + "/quote")) as Dictionary<string, object>;
            var qd = quote != null && quote.ContainsKey("data") ? quote["data"] as Dictionary<string, object> : null;
            // A buy is priced at the ask and a sell at the bid, the side a market order would
            // meet.
            double refPx = qd == null ? 0 : (dir > 0 ? Num(qd, "ask", 0) : Num(qd, "bid", 0));
            if (refPx <= 0) { Log("no live quote for " + marketId); return; }
            // Minimum order value checked against the live quote.
            why = TooSmall(mkt, qty, refPx);
            if (why != null) { Log("skipped " + cid + " - " + why); return; }

            // Levels keep the chart's distances, measured from the live quote.
            double stopPx = Math.Round(dir > 0 ? refPx - sd : refPx + sd, 2);
            double targetPx = Math.Round(dir > 0 ? refPx + td : refPx - td, 2);

            // Built by hand: J escapes quotes and backslashes in string values, and numbers use
            // invariant formatting so the decimal separator is always a dot.
            string body = "{" + J("client_order_id", cid) + "," + J("account_id", acctId) + "," + J("market_id", marketId)
                + "," + J("side", dir > 0 ? "buy" : "sell") + "," + J("type", "market")
                + ",\"size\":" + qty.ToString("0.########", Inv) + ",\"leverage\":" + lev.ToString(Inv)
                + "," + J("margin_mode", "cross")
                + ",\"expected_price\":" + refPx.ToString("0.########", Inv)
                + ",\"stop_loss_price\":" + stopPx.ToString("0.##", Inv)
                + ",\"take_profit_price\":" + targetPx.ToString("0.##", Inv) + "}";
            string summary = (dir > 0 ? "LONG " : "SHORT ") + qty.ToString("0.########", Inv) + " " + marketId
                + " @ ~" + refPx.ToString("0.##", Inv) + "  SL " + stopPx.ToString("0.##", Inv)
                + "  TP " + targetPx.ToString("0.##", Inv) + "  x" + lev + "  account " + acctId
                + " (" + Str(acct, "stage") + ")";

            // Dry run stops only after every read and check, so the logged body is exactly what
            // would have been posted.
            if (mode == GaldalinPerpsMode.DryRun)
            { Log("DRY RUN " + cid + " - " + summary); Log("DRY RUN body: " + body); return; }

            // This POST goes through the shared HttpClient directly, not through the Send
            // delegate.
            using (var req = new HttpRequestMessage(HttpMethod.Post, Base + "/orders"))
            {
                req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + key);
                // Repeating a signal for the same bar and direction resends the same key.
                req.Headers.TryAddWithoutValidation("Idempotency-Key", cid);
                req.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using (var resp = await http.SendAsync(req))
                {
                    string text = await resp.Content.ReadAsStringAsync();
                    int code = (int)resp.StatusCode;
                    // Only 200 and 201 count as sent; any other code is logged as REJECTED, with
                    // the response cut to 600 characters. Nothing about the order is tracked
                    // afterwards.
                    bool accepted = code == 200 || code == 201;
                    Log((accepted ? "SENT " : "REJECTED " + code + " ") + cid + " - " + summary);
                    Log("  response: " + (text.Length > 600 ? text.Substring(0, 600) + "..." : text));
                }
            }
        }

        // ------------------------------------------------------------------ stop sync / close

        public void SyncStop(string instrument, int dir, double chartEntry, double chartStop, GaldalinPerpsMode mode, string accountId)
        {
            // Moves the venue stop to follow a chart stop. The chart's entry-to-stop distance is
            // kept and measured from the position's actual fill price.
            if (mode == GaldalinPerpsMode.Off || dir == 0) return;
            string coin = CoinOf(instrument);
            if (coin == null) return;
            if (chartEntry <= 0 || chartStop <= 0) return;
            double prev;
            // A stop equal to the remembered one, within 1e-9, needs no venue calls.
            if (lastStop.TryGetValue(coin, out prev) && Math.Abs(prev - chartStop) < 1e-9) return;
            // Nothing is queued. Because lastStop is still unchanged, the same stop passes the
            // equality check the next time the caller passes it in.
            if (!busy.TryAdd(coin, 0)) { Log("stop sync deferred - another " + coin + " call is in flight (retries next bar)"); return; }
            Task.Run(async () =>
            {
                try { await RunSync(coin, dir, chartEntry, chartStop, accountId, mode); }
                catch (Exception e) { Log("STOP SYNC FAILED - " + e.GetType().Name + ": " + e.Message); }
                finally { byte _o; busy.TryRemove(coin, out _o); }
            });
        }

        public void CloseNow(string instrument, string why, GaldalinPerpsMode mode, string accountId)
        {
            // Closes whatever position is open on the coin's market, whoever opened it; any mode
            // but Off proceeds.
            if (mode == GaldalinPerpsMode.Off) return;
            string coin = CoinOf(instrument);
            if (coin == null) return;
            if (!busy.TryAdd(coin, 0)) { Log("close deferred - another " + coin + " call is in flight (retries next bar)"); return; }
            Task.Run(async () =>
            {
                try { await RunClose(coin, why ?? "strategy exit", accountId, mode); }
                catch (Exception e) { Log("CLOSE FAILED - " + e.GetType().Name + ": " + e.Message); }
                finally { byte _o; busy.TryRemove(coin, out _o); }
            });
        }

        /// <summary>
        /// Dropping the remembered stop makes the next SyncStop proceed even with the same value.
        /// </summary>
        public void Forget(string instrument)
        {
            string coin = CoinOf(instrument);
            if (coin != null) { double _s; lastStop.TryRemove(coin, out _s); }
        }

        /// <summary>
        /// Same mapping as Submit: BTC wins when both names appear, and null means the chart is
        /// neither coin.
        /// </summary>
        static string CoinOf(string instrument)
        {
            string inst = (instrument ?? "").ToUpperInvariant();
            return inst.Contains("BTC") ? "BTC" : inst.Contains("ETH") ? "ETH" : null;
        }

        async Task RunSync(string coin, int dir, double chartEntry, double chartStop, string accountId, GaldalinPerpsMode mode)
        {
            string key = ReadKey();
            if (key == null) { Log("no API key - cannot sync the stop"); return; }
            // AccountId and MarketId reduce Account and Market to their ids and return null after
            // those have logged why.
            string acctId = await AccountId(key, accountId);          if (acctId == null) return;
            string marketId = await MarketId(key, coin, acctId);      if (marketId == null) return;

            var pos = await OpenPosition(key, acctId, marketId);
            if (pos == null) { Log("no open " + coin + " position to manage - stop sync skipped"); return; }
            string posId = Str(pos, "id");
            double posSize = Num(pos, "size", 0);
            double perpEntry = Num(pos, "entry_price", 0);
            // Any side other than "long" is treated as short.
            bool isLong = Str(pos, "side").ToLowerInvariant() == "long";
            if (posSize <= 0 || perpEntry <= 0) { Log("position " + posId + " has no usable size/entry - stop sync skipped"); return; }
            // Example, long: fill 60120, chart entry 60000 and chart stop 59800 keep a 200
            // distance, so want is 59920. Short: fill 60120, chart entry 60000 and stop 60250 give
            // 60370.
            double want = Math.Round(isLong ? perpEntry - (chartEntry - chartStop) : perpEntry + (chartStop - chartEntry), 2);

            Dictionary<string, object> stopOrder = null;
            var expected = new List<string>();
            // Every working exit order of the position is recorded as id, price and size to form
            // the snapshot the modify call carries; orders lacking any of the three are left out
            // of it.
            foreach (var o in await ExitOrders(key, acctId, marketId, posId))
            {
                string oid = Str(o, "id");
                // Size falls back to initial_size and then to zero, which excludes the order.
                double px = OrderPrice(o), sz = Num(o, "size", Num(o, "initial_size", 0));
                if (oid.Length == 0 || px <= 0 || sz <= 0) continue;
                expected.Add("{" + J("order_id", oid) + ",\"price\":" + px.ToString("0.########", Inv)
                    + ",\"size\":" + sz.ToString("0.########", Inv) + "}");
                // If several stop orders match, the last one listed is the one moved.
                if (IsStop(o)) stopOrder = o;
            }
            if (stopOrder == null)
            { Log("no working stop order found on " + marketId + " - nothing to move (the attached stop may already have filled)"); return; }

            double current = OrderPrice(stopOrder);
            // The stop only tightens: a long moves only up and a short only down. Example: a long
            // with want 59920 and current 59950 is left as is, and the chart stop is still
            // remembered so it is not rechecked.
            if (isLong ? want <= current + 1e-9 : want >= current - 1e-9) { lastStop[coin] = chartStop; return; }

            // The expected position size and order list go with the single modify operation; a 409
            // answer is treated below as a stale snapshot.
            string body = "{\"expected_position_size\":" + posSize.ToString("0.########", Inv)
                + ",\"expected_orders\":[" + string.Join(",", expected.ToArray()) + "],\"operations\":[{"
                + J("kind", "modify") + "," + J("order_id", Str(stopOrder, "id"))
                + ",\"price\":" + want.ToString("0.##", Inv) + "}]}";
            string summary = "stop " + current.ToString("0.##", Inv) + " -> " + want.ToString("0.##", Inv)
                + " on " + marketId + " (chart " + chartStop.ToString("0.##", Inv) + ")";

            // Dry run remembers the stop as handled, so each distinct stop is logged once.
            if (mode == GaldalinPerpsMode.DryRun) { Log("DRY RUN " + summary); lastStop[coin] = chartStop; return; }

            using (var req = new HttpRequestMessage(new HttpMethod("PUT"), Base + "/positions/" + Uri.EscapeDataString(posId) + "/exit-orders"))
            {
                req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + key);
                req.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using (var resp = await http.SendAsync(req))
                {
                    string text = await resp.Content.ReadAsStringAsync();
                    int code = (int)resp.StatusCode;
                    // The stop is remembered only on success, so any failure lets the same stop
                    // through the early check next time.
                    if (code == 200 || code == 201) { lastStop[coin] = chartStop; Log("STOP MOVED - " + summary); return; }
                    if (code == 409) { Log("stop move hit a stale snapshot (409) - retrying next bar"); return; }
                    Log("STOP MOVE REJECTED " + code + " - " + summary);
                    Log("  response: " + (text.Length > 400 ? text.Substring(0, 400) + "..." : text));
                }
            }
        }

        async Task RunClose(string coin, string why, string accountId, GaldalinPerpsMode mode)
        {
            string key = ReadKey();
            if (key == null) { Log("no API key - cannot close"); return; }
            string acctId = await AccountId(key, accountId);          if (acctId == null) return;
            string marketId = await MarketId(key, coin, acctId);      if (marketId == null) return;

            var pos = await OpenPosition(key, acctId, marketId);
            if (pos == null) { Log("no open " + coin + " position to close (" + why + ")"); return; }
            string posId = Str(pos, "id");
            // Side and size are read as text just for the log line.
            string summary = "CLOSE " + Str(pos, "side") + " " + Str(pos, "size") + " " + marketId + " - " + why;

            // Forget accepts the coin name because CoinOf maps "BTC" and "ETH" to themselves.
            if (mode == GaldalinPerpsMode.DryRun) { Log("DRY RUN " + summary); Forget(coin); return; }

            // One key per position, so repeated close requests for the same position share it.
            string idem = "galdalin-close-" + posId;
            using (var req = new HttpRequestMessage(HttpMethod.Post, Base + "/positions/" + Uri.EscapeDataString(posId) + "/close"))
            {
                req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + key);
                req.Headers.TryAddWithoutValidation("Idempotency-Key", idem);
                req.Content = new StringContent("{" + J("type", "market") + "}", Encoding.UTF8, "application/json");
                using (var resp = await http.SendAsync(req))
                {
                    string text = await resp.Content.ReadAsStringAsync();
                    int code = (int)resp.StatusCode;
                    bool accepted = code == 200 || code == 201;
                    Log((accepted ? "CLOSED - " : "CLOSE REJECTED " + code + " - ") + summary);
                    if (!accepted)
                    {
                        Log("  response: " + (text.Length > 400 ? text.Substring(0, 400) + "..." : text));
                        return;
                    }
                    // The remembered stop is cleared only once the close is accepted.
                    double _s; lastStop.TryRemove(coin, out _s);
                }
            }
        }

        // ------------------------------------------------------------------ tracked trades

        public GaldalinPerpsTrade Open(string instrument, int dir, double entry, double stop, double target,
            DateTime barTime, GaldalinPerpsMode mode, double sizeBtc, double sizeEth, int leverage, string accountId)
        {
            // A trade object is returned even when skipped, so the caller always holds one record
            // per signal and reads its state instead of log lines.
            var t = new GaldalinPerpsTrade
            {
                Instrument = instrument, Dir = dir, ChartEntry = entry, InitialStop = stop, DesiredStop = stop,
                ChartTarget = target, Mode = mode, AccountArg = accountId, Leverage = leverage
            };
            string coin = CoinOf(instrument);
            t.Coin = coin;
            // Skip reasons are the same as Submit's, but they are recorded on the trade through To
            // rather than logged.
            if (mode == GaldalinPerpsMode.Off || dir == 0) { t.To(GaldalinBridgeState.Skipped, "bridge off / no direction"); return t; }
            if (coin == null) { t.To(GaldalinBridgeState.Skipped, instrument + " is not a BTC or ETH chart"); return t; }
            double sd = Math.Abs(entry - stop), td = Math.Abs(target - entry);
            if (entry <= 0 || sd <= 0 || td <= 0) { t.To(GaldalinBridgeState.Skipped, "unusable levels"); return t; }
            t.Size = coin == "BTC" ? sizeBtc : sizeEth;
            t.StopDist = sd;
            t.TargetDist = td;
            // Same id scheme as Submit, so a tracked entry and a Submit for the same bar and
            // direction share an idempotency key.
            t.Cid = "galdalin-" + product.ToLowerInvariant() + "-" + coin.ToLowerInvariant() + "-"
                + barTime.ToString("yyyyMMddHHmm", Inv) + "-" + (dir > 0 ? "l" : "s");
            // An entry that meets a running operation for this coin is marked Skipped and is never
            // retried.
            if (!busy.TryAdd(coin, 0)) { t.To(GaldalinBridgeState.Skipped, "another " + coin + " call is in flight - entry NOT sent"); return t; }
            t.To(GaldalinBridgeState.EntryPending, "sending");
            // Set before the task starts, so a Service call that arrives first will not launch a
            // second operation; it is cleared in the finally block.
            t.InFlight = true;
            t.LastOp = Task.Run(async () =>
            {
                try { await OpenOp(t, true); }
                catch (Exception e) { t.To(GaldalinBridgeState.Uncertain, "entry outcome unknown - " + e.GetType().Name + ": " + e.Message); }
                finally
                {
                    t.InFlight = false;
                    byte _o; busy.TryRemove(coin, out _o);
                    // One status line per finished operation, printed through Drain.
                    Log(t.Line());
                }
            });
            return t;
        }

        public void SetStop(GaldalinPerpsTrade t, double chartStop)
        {
            // Only records the wish under the Gate lock; ManageOp applies it later. It ratchets:
            // for a long with DesiredStop 59500, 59700 is taken and a later 59600 is ignored.
            if (t == null || chartStop <= 0) return;
            lock (t.Gate)
            {
                if (t.Dir > 0 ? chartStop > t.DesiredStop : chartStop < t.DesiredStop)
                    t.DesiredStop = chartStop;
            }
        }

        public void RequestClose(GaldalinPerpsTrade t, string why)
        {
            if (t == null || t.Terminal) return;
            lock (t.Gate)
            {
                // The first close reason is kept; later requests with other reasons change
                // nothing.
                if (!t.CloseWanted) { t.CloseWanted = true; t.CloseWhy = why ?? "strategy exit"; }
            }
            // Only an Owned trade moves at once; an entry still pending picks up the flag in
            // Resolve, and other states simply keep it.
            if (t.State == GaldalinBridgeState.Owned)
                t.To(GaldalinBridgeState.ExitPending, "close requested - " + t.CloseWhy);
        }

        public void Service(GaldalinPerpsTrade t)
        {
            // Terminal, busy and Mismatch trades are left alone; Mismatch stays untouched from
            // then on.
            if (t == null || t.Terminal || t.InFlight || t.State == GaldalinBridgeState.Mismatch) return;
            // A busy coin only counts a deferral; the caller's next Service call tries again.
            if (!busy.TryAdd(t.Coin, 0)) { t.Deferred++; return; }
            t.InFlight = true;
            t.LastOp = Task.Run(async () =>
            {
                try
                {
                    // Uncertain resends the entry, EntryPending looks for the position, and every
                    // other non-terminal state goes to ManageOp.
                    if (t.State == GaldalinBridgeState.Uncertain) await OpenOp(t, false);
                    else if (t.State == GaldalinBridgeState.EntryPending) await Resolve(t);
                    else await ManageOp(t);
                }
                catch (Exception e) { t.Note = "venue call failed (" + e.GetType().Name + ": " + e.Message + ") - retried next bar"; }
                finally
                {
                    t.InFlight = false;
                    byte _o; busy.TryRemove(t.Coin, out _o);
                    Log(t.Line());
                }
            });
        }

        async Task OpenOp(GaldalinPerpsTrade t, bool first)
        {
            string key = KeySource();
            // On the first run nothing has been sent, so a failure is final (Skipped); on a resend
            // the earlier attempt may have landed, so the trade stays Uncertain.
            if (key == null) { t.To(first ? GaldalinBridgeState.Skipped : GaldalinBridgeState.Uncertain, "no API key"); return; }
            var acct = await Account(key, t.AccountArg);
            if (acct == null) { t.To(first ? GaldalinBridgeState.Skipped : GaldalinBridgeState.Uncertain, "account not resolved"); return; }
            t.AccountId = Str(acct, "id");
            var mkt = await Market(key, t.Coin);
            if (mkt == null) { t.To(first ? GaldalinBridgeState.Skipped : GaldalinBridgeState.Uncertain, "no tradable market"); return; }
            t.MarketId = Str(mkt, "market_id");

            // Only the first run checks the market, sizes, quotes and builds the body; resends
            // reuse the stored Body and Cid, so the repeated request is identical and carries the
            // same idempotency key.
            if (first)
            {
                var existing = await OpenPosition(key, t.AccountId, t.MarketId);
                if (existing != null)
                { t.To(GaldalinBridgeState.Skipped, "market already holds position " + Str(existing, "id") + " - NOT adopted, entry not sent"); return; }

                int dec = (int)Num(mkt, "size_decimals", 3);
                double maxLev = Num(mkt, "max_leverage", 0);
                // Same rounding as Run, e.g. 0.0157 at 3 decimals gives 0.015.
                t.Qty = Math.Floor(Math.Round(t.Size * Math.Pow(10, dec), 9)) / Math.Pow(10, dec);
                if (t.Qty <= 0) { t.To(GaldalinBridgeState.Skipped, "size rounds to zero"); return; }
                string why = TooSmall(mkt, t.Qty, 0);
                if (why != null) { t.To(GaldalinBridgeState.Skipped, why); return; }
                int lev = maxLev > 0 ? (int)Math.Min(t.Leverage, Math.Floor(maxLev)) : t.Leverage;
                t.Leverage = Math.Max(1, lev);

                var quote = Parse(await Get(key, "/markets/" + Uri.EscapeDataString(t.MarketId) + "/quote")) as Dictionary<string, object>;
                var qd = quote != null && quote.ContainsKey("data") ? quote["data"] as Dictionary<string, object> : null;
                double refPx = qd == null ? 0 : (t.Dir > 0 ? Num(qd, "ask", 0) : Num(qd, "bid", 0));
                if (refPx <= 0) { t.To(GaldalinBridgeState.Skipped, "no live quote"); return; }
                why = TooSmall(mkt, t.Qty, refPx);
                if (why != null) { t.To(GaldalinBridgeState.Skipped, why); return; }

                // Stop and target use the stored chart distances measured from the live quote, the
                // same way Run does.
                t.Body = "{" + J("client_order_id", t.Cid) + "," + J("account_id", t.AccountId) + "," + J("market_id", t.MarketId)
                    + "," + J("side", t.Dir > 0 ? "buy" : "sell") + "," + J("type", "market")
                    + ",\"size\":" + t.Qty.ToString("0.########", Inv) + ",\"leverage\":" + t.Leverage.ToString(Inv)
                    + "," + J("margin_mode", "cross")
                    + ",\"expected_price\":" + refPx.ToString("0.########", Inv)
                    + ",\"stop_loss_price\":" + Math.Round(t.Dir > 0 ? refPx - t.StopDist : refPx + t.StopDist, 2).ToString("0.##", Inv)
                    + ",\"take_profit_price\":" + Math.Round(t.Dir > 0 ? refPx + t.TargetDist : refPx - t.TargetDist, 2).ToString("0.##", Inv) + "}";

                if (t.Mode == GaldalinPerpsMode.DryRun) { t.To(GaldalinBridgeState.DryRun, "DRY RUN - would send " + t.Body); return; }
            }

            // A resend with no stored body means the first attempt never got far enough to build
            // one.
            if (t.Body == null) { t.To(GaldalinBridgeState.Skipped, "nothing was sent"); return; }

            Reply reply;
            // Exceptions from the transport, such as a timeout, cannot show whether the order
            // arrived, so the trade stays Uncertain for a resend.
            try { reply = await Send("POST", "/orders", t.Body, key, t.Cid); }
            catch (Exception e)
            {
                t.To(GaldalinBridgeState.Uncertain, "entry sent, outcome unknown (" + e.GetType().Name + ") - will re-send the same request");
                return;
            }
            // The response text is kept so Resolve can read the order's status and position id,
            // and Resolve runs at once in the same operation.
            if (reply.Code == 200 || reply.Code == 201)
            {
                t.OrderText = reply.Text;
                t.To(GaldalinBridgeState.EntryPending, "accepted - waiting for the position");
                await Resolve(t);
                return;
            }
            // Server errors, 408 and 429 are treated as passing and lead to a resend; any other
            // code is a final rejection with the body cut to 200 characters.
            if (reply.Code >= 500 || reply.Code == 408 || reply.Code == 429)
            {
                t.To(GaldalinBridgeState.Uncertain, "entry answer " + reply.Code + " - will re-send the same request");
                return;
            }
            t.To(GaldalinBridgeState.Rejected, "entry REJECTED " + reply.Code + ": "
                + (reply.Text.Length > 200 ? reply.Text.Substring(0, 200) : reply.Text));
        }

        /// <summary>
        /// Decides whether the position on the market belongs to this trade, using the stored order
        /// response.
        /// </summary>
        async Task Resolve(GaldalinPerpsTrade t)
        {
            string key = KeySource();
            if (key == null) return;
            var root = Parse(t.OrderText ?? "") as Dictionary<string, object>;
            // The order may sit under a data envelope or at the root of the response.
            var order = root != null && root.ContainsKey("data") ? root["data"] as Dictionary<string, object> : root;
            string posId = order == null ? "" : Str(order, "position_id");
            string status = order == null ? "" : Str(order, "status").ToLowerInvariant();
            // Only these statuses end the trade; any other status, or none, goes on to look for
            // the position.
            if (status == "rejected" || status == "cancelled" || status == "canceled" || status == "expired")
            { t.To(GaldalinBridgeState.Rejected, "order " + status + " by the venue"); return; }

            var pos = await OpenPosition(key, t.AccountId, t.MarketId);
            // No position yet leaves the state as EntryPending, so the next Service call runs
            // Resolve again with the same stored response.
            if (pos == null) { t.Note = "accepted, no position yet - checked again next bar"; return; }
            string heldId = Str(pos, "id");
            bool sameSide = (Str(pos, "side").ToLowerInvariant() == "long") == (t.Dir > 0);
            // If the order named a position, the market's position must be that one; if it named
            // none, the position is adopted, relying on the empty-market check before sending and
            // the per-coin lock.
            if (posId.Length > 0 && posId != heldId)
            { t.To(GaldalinBridgeState.Mismatch, "the market holds " + heldId + ", our order opened " + posId + " - NOT managed"); return; }
            if (!sameSide)
            { t.To(GaldalinBridgeState.Mismatch, "position " + heldId + " is on the other side - NOT managed"); return; }

            t.PositionId = heldId;
            t.PerpEntry = Num(pos, "entry_price", 0);
            t.OwnershipBasis = posId.Length > 0 ? "order.position_id" : "empty market before send + per-coin lock";
            t.To(GaldalinBridgeState.Owned, "owns position " + heldId + " (" + t.OwnershipBasis + ")");
            // A close asked for while the entry was pending is applied as soon as ownership is
            // settled.
            if (t.CloseWanted)
                t.To(GaldalinBridgeState.ExitPending, "close was requested while pending - " + t.CloseWhy);
        }

        async Task ManageOp(GaldalinPerpsTrade t)
        {
            string key = KeySource();
            if (key == null) return;
            // A position missing from the list, or marked closed, means the trade is flat, whether
            // by this bridge's close or the venue's own stop or target.
            var pos = await PositionById(key, t.AccountId, t.PositionId);
            if (pos == null)
            {
                t.To(GaldalinBridgeState.Flat, "venue shows position " + t.PositionId + " closed"
                    + (t.CloseWanted ? " (" + t.CloseWhy + ")" : " (its own stop / target)"));
                return;
            }
            // A position that now shows the other side is dropped from management.
            if ((Str(pos, "side").ToLowerInvariant() == "long") != (t.Dir > 0))
            { t.To(GaldalinBridgeState.Mismatch, "position " + t.PositionId + " changed side - NOT managed"); return; }

            if (t.CloseWanted)
            {
                // Each attempt is counted, and all attempts share one idempotency key per
                // position; the trade becomes Flat only when a later read no longer finds the
                // position.
                t.CloseAttempts++;
                var closeReply = await Send("POST", "/positions/" + Uri.EscapeDataString(t.PositionId) + "/close",
                    "{" + J("type", "market") + "}", key, "galdalin-close-" + t.PositionId);
                t.Note = closeReply.Code == 200 || closeReply.Code == 201
                    ? "close accepted - waiting for the venue to show flat"
                    : "close answer " + closeReply.Code + " - retried next bar";
                return;
            }

            // The fill price falls back to the stored one when the read lacks it.
            double perpEntry = Num(pos, "entry_price", t.PerpEntry);
            double posSize = Num(pos, "size", 0);
            Dictionary<string, object> stopOrder = null;
            var expected = new List<string>();
            // Same snapshot collection as RunSync: every working exit order of the position with
            // an id, price and size, and the last stop-type order is kept as the one to move.
            foreach (var o in await ExitOrders(key, t.AccountId, t.MarketId, t.PositionId))
            {
                string oid = Str(o, "id");
                double px = OrderPrice(o), sz = Num(o, "size", Num(o, "initial_size", 0));
                if (oid.Length == 0 || px <= 0 || sz <= 0) continue;
                expected.Add("{" + J("order_id", oid) + ",\"price\":" + px.ToString("0.########", Inv)
                    + ",\"size\":" + sz.ToString("0.########", Inv) + "}");
                if (IsStop(o)) stopOrder = o;
            }

            double desired;
            lock (t.Gate) desired = t.DesiredStop;
            // Desired is read under Gate because SetStop writes it from the caller's thread; it
            // uses the same formula as RunSync, e.g. long fill 60120, chart entry 60000 and
            // desired 59800 give 59920.
            double want = Math.Round(t.Dir > 0 ? perpEntry - (t.ChartEntry - desired) : perpEntry + (desired - t.ChartEntry), 2);
            if (stopOrder == null) { t.Note = "no working stop on the owned position"; return; }

            double current = OrderPrice(stopOrder);
            // Counts as done when within half a cent or when moving would loosen the stop.
            // Example: a long with want 59920 and current 59950 is confirmed without a call.
            if (Math.Abs(current - want) < 0.005 || (t.Dir > 0 ? want < current : want > current))
            {
                t.ConfirmedStop = desired;
                t.Note = "stop confirmed at " + current.ToString("0.##", Inv);
                return;
            }

            string body = "{\"expected_position_size\":" + posSize.ToString("0.########", Inv)
                + ",\"expected_orders\":[" + string.Join(",", expected.ToArray()) + "],\"operations\":[{"
                + J("kind", "modify") + "," + J("order_id", Str(stopOrder, "id"))
                + ",\"price\":" + want.ToString("0.##", Inv) + "}]}";
            // No idempotency key is sent; success only sets a note, and the next ManageOp reads
            // the stop back to confirm it.
            var moveReply = await Send("PUT", "/positions/" + Uri.EscapeDataString(t.PositionId) + "/exit-orders", body, key, null);
            t.Note = moveReply.Code == 200 || moveReply.Code == 201
                ? "stop move sent - confirmed when read back"
                : "stop move answer " + moveReply.Code + " - retried next bar";
        }

        // ------------------------------------------------------------------ venue reads

        async Task<Dictionary<string, object>> PositionById(string key, string acctId, string posId)
        {
            // Scans every position of the account and returns the first non-closed one with this
            // id.
            foreach (object row in Data(await Get(key, "/positions?account_id=" + Uri.EscapeDataString(acctId))))
            {
                var p = row as Dictionary<string, object>;
                if (p != null && Str(p, "id") == posId && Str(p, "status") != "closed") return p;
            }
            return null;
        }

        async Task<string> AccountId(string key, string accountId)
        {
            var acct = await Account(key, accountId);
            return acct == null ? null : Str(acct, "id");
        }

        /// <summary>
        /// With an explicit id, the first account with that id is found in any status. Without one,
        /// exactly one account with status "active" must exist. Example: two active accounts log
        /// both ids and return null.
        /// </summary>
        async Task<Dictionary<string, object>> Account(string key, string accountId)
        {
            var rows = Data(await Get(key, "/accounts"));
            Dictionary<string, object> found = null;
            var active = new List<string>();
            foreach (object row in rows)
            {
                var a = row as Dictionary<string, object>;
                if (a == null) continue;
                string id = Str(a, "id");
                if (!string.IsNullOrEmpty(accountId)) { if (id == accountId) found = a; }
                else if (Str(a, "status") == "active") { active.Add(id); found = a; }
            }
            if (string.IsNullOrEmpty(accountId) && active.Count != 1)
            {
                Log(active.Count == 0 ? "no active MyFundedPerps account found"
                    : "more than one active account (" + string.Join(", ", active.ToArray()) + ") - set 'account id' in the strategy");
                return null;
            }
            if (found == null) { Log("account id '" + accountId + "' not found under this API key"); return null; }
            return found;
        }

        /// <summary>
        /// Markets with trading_enabled false or reduce_only true are skipped (missing flags
        /// default to tradable and not reduce-only); the highest Rank wins and ties keep the first
        /// listed.
        /// </summary>
        async Task<Dictionary<string, object>> Market(string key, string coin)
        {
            var rows = Data(await Get(key, "/markets"));
            Dictionary<string, object> best = null;
            foreach (object row in rows)
            {
                var m = row as Dictionary<string, object>;
                if (m == null || !IsCoin(m, coin) || !Bool(m, "trading_enabled", true) || Bool(m, "reduce_only", false)) continue;
                if (best == null || Rank(m) > Rank(best)) best = m;
            }
            if (best == null) Log("no tradable " + coin + " market among the " + rows.Count + " markets MyFundedPerps lists");
            return best;
        }

        internal static bool IsCoin(Dictionary<string, object> m, string coin)
        {
            // Example: symbol "btc" matches BTC, and coin values such as "ETHUSDT" or "ETH-PERP"
            // match ETH.
            if (string.Equals(Str(m, "symbol"), coin, StringComparison.OrdinalIgnoreCase)) return true;
            string c = Str(m, "coin").ToUpperInvariant();
            return c == coin || c.StartsWith(coin + "USD") || c.StartsWith(coin + "-");
        }

        static int Rank(Dictionary<string, object> m)
        {
            // Scores run from 0 to 3: a default venue scores 2 and the named provider scores 1, so
            // a default venue always beats the provider alone.
            return (Bool(m, "default_venue", false) ? 2 : 0) + (Str(m, "provider") == "binance" ? 1 : 0);
        }

        static string TooSmall(Dictionary<string, object> mkt, double qty, double px)
        {
            // A missing minimum reads as zero and disables that check.
            double minSize = Num(mkt, "min_size", 0);
            double minNotional = Num(mkt, "min_notional", 0);
            // The 1e-12 margin keeps a floored quantity equal to the minimum from failing through
            // floating-point error.
            if (minSize > 0 && qty < minSize - 1e-12)
                return "size " + qty.ToString("0.########", Inv) + " is below this market's minimum " + minSize.ToString("0.########", Inv);
            // Example: a 10 minimum with 0.0002 at 60000 is worth 12 and passes, while 0.0001 is
            // worth 6 and fails.
            if (px > 0 && minNotional > 0 && qty * px < minNotional)
                return "order value $" + (qty * px).ToString("0.##", Inv) + " is below this market's minimum $" + minNotional.ToString("0.##", Inv);
            return null;
        }

        async Task<string> MarketId(string key, string coin, string acctId)
        {
            var mkt = await Market(key, coin);
            return mkt == null ? null : Str(mkt, "market_id");
        }

        async Task<Dictionary<string, object>> OpenPosition(string key, string acctId, string marketId)
        {
            foreach (object row in Data(await Get(key, "/positions?account_id=" + Uri.EscapeDataString(acctId))))
            {
                var p = row as Dictionary<string, object>;
                // Returns the first non-closed position on the market, whatever its side.
                if (p != null && Str(p, "market_id") == marketId && Str(p, "status") != "closed") return p;
            }
            return null;
        }

        async Task<List<Dictionary<string, object>>> ExitOrders(string key, string acctId, string marketId, string posId)
        {
            var got = new List<Dictionary<string, object>>();
            // Reads one page of up to 100 working orders for the account.
            foreach (object row in Data(await Get(key, "/orders?account_id=" + Uri.EscapeDataString(acctId) + "&status=working&limit=100")))
            {
                var o = row as Dictionary<string, object>;
                if (o == null || Str(o, "market_id") != marketId) continue;
                string target = Str(o, "target_position_id");
                // Orders aimed at another position are skipped; untargeted ones count only when
                // they are reduce-only.
                if (target.Length > 0 && target != posId) continue;
                if (target.Length == 0 && !Bool(o, "reduce_only", false)) continue;
                got.Add(o);
            }
            return got;
        }

        static bool IsStop(Dictionary<string, object> o)
        {
            // Matches any type containing "stop" or the stop_loss bracket role.
            return Str(o, "type").ToLowerInvariant().Contains("stop") || Str(o, "bracket_role") == "stop_loss";
        }

        static double OrderPrice(Dictionary<string, object> o)
        {
            // Tries trigger price, then limit price, then expected price; zero means no usable
            // price.
            double px = Num(o, "trigger_price", 0);
            if (px <= 0) px = Num(o, "limit_price", 0);
            if (px <= 0) px = Num(o, "expected_price", 0);
            return px;
        }

        // ------------------------------------------------------------------ transport

        static async Task<string> Get(string key, string path)
        {
            // Any non-2xx answer throws. The message drops the query string, so the account id
            // does not appear in it, and keeps at most 300 characters of the body.
            var reply = await Send("GET", path, null, key, null);
            if (reply.Code < 200 || reply.Code > 299)
                throw new Exception("GET " + path.Split('?')[0] + " returned " + reply.Code + ": "
                    + (reply.Text.Length > 300 ? reply.Text.Substring(0, 300) : reply.Text));
            return reply.Text;
        }

        /// <summary>
        /// Returns any status code as a Reply; only transport failures and timeouts throw.
        /// </summary>
        static async Task<Reply> RealSend(string method, string path, string body, string key, string idem)
        {
            using (var req = new HttpRequestMessage(new HttpMethod(method), Base + path))
            {
                req.Headers.TryAddWithoutValidation("Authorization", "Bearer " + key);
                if (idem != null) req.Headers.TryAddWithoutValidation("Idempotency-Key", idem);
                if (body != null) req.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using (var resp = await http.SendAsync(req))
                {
                    var reply = new Reply { Code = (int)resp.StatusCode };
                    reply.Text = await resp.Content.ReadAsStringAsync();
                    return reply;
                }
            }
        }

        /// <summary>
        /// Any file error reads as no key.
        /// </summary>
        static string ReadKey()
        {
            try
            {
                if (!File.Exists(KeyPath)) return null;
                string key = File.ReadAllText(KeyPath).Trim();
                return key.Length == 0 ? null : key;
            }
            catch { return null; }
        }

        // ------------------------------------------------------------------ JSON

        static string J(string k, string v)
        {
            // Escapes only backslashes and double quotes; null becomes an empty string.
            return "\"" + k + "\":\"" + (v ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Returns the envelope's data array or an empty list, never null, so callers can loop over
        /// it directly.
        /// </summary>
        static List<object> Data(string json)
        {
            var root = Parse(json) as Dictionary<string, object>;
            if (root == null || !root.ContainsKey("data")) return new List<object>();
            return root["data"] as List<object> ?? new List<object>();
        }

        /// <summary>
        /// A missing or null value gives "". Doubles use invariant formatting with up to eight
        /// decimals, so a numeric id 123 reads as "123", and bools read as "True" or "False".
        /// </summary>
        static string Str(Dictionary<string, object> d, string k)
        {
            object v;
            if (!d.TryGetValue(k, out v) || v == null) return "";
            if (v is double) return ((double)v).ToString("0.########", Inv);
            return v.ToString();
        }

        /// <summary>
        /// Numeric strings are accepted too, e.g. "0.001" gives 0.001; anything unparsable gives
        /// the default.
        /// </summary>
        static double Num(Dictionary<string, object> d, string k, double dflt)
        {
            object v;
            if (!d.TryGetValue(k, out v) || v == null) return dflt;
            if (v is double) return (double)v;
            double n;
            return double.TryParse(v.ToString(), NumberStyles.Float, Inv, out n) ? n : dflt;
        }

        static bool Bool(Dictionary<string, object> d, string k, bool dflt)
        {
            object v;
            if (!d.TryGetValue(k, out v) || v == null) return dflt;
            // Only real JSON booleans count; a string "true" gives the default.
            return v is bool ? (bool)v : dflt;
        }

        /// <summary>
        /// A lenient parse: reads the first value, ignores trailing text, and turns malformed parts
        /// into null or partial results.
        /// </summary>
        static object Parse(string s)
        {
            int i = 0;
            return Value(s, ref i);
        }

        static void Ws(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        /// <summary>
        /// Objects become Dictionary (a repeated key keeps its last value), arrays become List, and
        /// numbers become double.
        /// </summary>
        static object Value(string s, ref int i)
        {
            Ws(s, ref i);
            if (i >= s.Length) return null;
            char c = s[i];
            if (c == '{')
            {
                var obj = new Dictionary<string, object>();
                i++;
                Ws(s, ref i);
                if (i < s.Length && s[i] == '}') { i++; return obj; }
                while (i < s.Length)
                {
                    Ws(s, ref i);
                    string name = StrLit(s, ref i);
                    Ws(s, ref i);
                    // A missing colon is tolerated and the value is read anyway.
                    if (i < s.Length && s[i] == ':') i++;
                    obj[name] = Value(s, ref i);
                    Ws(s, ref i);
                    // A comma continues the object; anything else ends it, with or without a
                    // closing brace.
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == '}') i++;
                    break;
                }
                return obj;
            }
            if (c == '[')
            {
                var list = new List<object>();
                i++;
                Ws(s, ref i);
                if (i < s.Length && s[i] == ']') { i++; return list; }
                while (i < s.Length)
                {
                    list.Add(Value(s, ref i));
                    Ws(s, ref i);
                    // Same rule for arrays: a comma continues, and anything else ends the list.
                    if (i < s.Length && s[i] == ',') { i++; continue; }
                    if (i < s.Length && s[i] == ']') i++;
                    break;
                }
                return list;
            }
            if (c == '"') return StrLit(s, ref i);
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
            if (s.Length - i >= 5 && string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
            if (s.Length - i >= 4 && string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
            // Scans sign, digit, dot and exponent characters. A character that starts no known
            // value yields null without advancing, and the enclosing loop then stops there.
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            double n;
            if (!double.TryParse(s.Substring(start, i - start), NumberStyles.Float, Inv, out n)) return null;
            return n;
        }

        static string StrLit(string s, ref int i)
        {
            // Not at a quote gives an empty string without advancing.
            if (i >= s.Length || s[i] != '"') return "";
            i++;
            var sb = new StringBuilder();
            while (i < s.Length && s[i] != '"')
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char esc = s[i + 1];
                    if (esc == 'u' && i + 5 < s.Length)
                    {
                        int code;
                        if (int.TryParse(s.Substring(i + 2, 4), NumberStyles.HexNumber, Inv, out code))
                            sb.Append((char)code);
                        i += 6;
                    }
                    else
                    {
                        switch (esc)
                        {
                            case 't': sb.Append('\t'); break;
                            case 'n': sb.Append('\n'); break;
                            case 'r': sb.Append('\r'); break;
                            case 'f': sb.Append('\f'); break;
                            case 'b': sb.Append('\b'); break;
                            // Escapes such as \", \\ and \/ add the character itself.
                            default: sb.Append(esc); break;
                        }
                        i += 2;
                    }
                }
                else
                {
                    sb.Append(s[i]);
                    i++;
                }
            }
            // Steps past the closing quote; for an unterminated string this moves past the end,
            // which every later bounds check treats as the end.
            i++;
            return sb.ToString();
        }
    }
}
