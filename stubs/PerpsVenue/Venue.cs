/*
 * Stand-in for the perpetual-futures venue's REST API (not the real venue): an HttpListener on
 * 127.0.0.1 that keeps real state (accounts, markets, quotes, positions, working exit orders and
 * the replies given to idempotency keys) and answers the calls the bridge makes. Tests may change
 * the state directly, holding Gate. Run by itself: PerpsVenue.exe PORT API_KEY [SEED_FILE].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace PerpsVenue
{
    public sealed class Venue
    {
        public readonly object Gate = new object();
        public List<Dictionary<string, object>> Accounts, Markets, Positions, Orders;
        /// <summary>Market id to its quote, {"bid": .., "ask": ..}.</summary>
        public Dictionary<string, object> Quotes;
        Dictionary<string, KeyValuePair<int, string>> replies;
        readonly string apiKey;
        readonly HttpListener listener = new HttpListener();
        readonly JavaScriptSerializer json = new JavaScriptSerializer();
        int lastId;

        public Venue(string apiKey, string seedJson)
        {
            this.apiKey = apiKey;
            Load(seedJson);
        }

        static void Main(string[] args)
        {
            if (args.Length < 2) { Console.Error.WriteLine("usage: PerpsVenue.exe PORT API_KEY [SEED_FILE]"); Environment.Exit(2); }
            string seed = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            var venue = new Venue(args[1], File.ReadAllText(seed));
            Console.WriteLine("perps venue stand-in listening on " + venue.Start(int.Parse(args[0])));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Replaces the whole state with the seed's accounts, markets and quotes.</summary>
        public void Load(string seedJson)
        {
            var seed = json.Deserialize<Dictionary<string, object>>(seedJson);
            lock (Gate)
            {
                Accounts = Rows(seed["accounts"]);
                Markets = Rows(seed["markets"]);
                Quotes = (Dictionary<string, object>)seed["quotes"];
                Positions = new List<Dictionary<string, object>>();
                Orders = new List<Dictionary<string, object>>();
                replies = new Dictionary<string, KeyValuePair<int, string>>();
            }
        }

        /// <summary>Listens on 127.0.0.1 (port 0 takes a free one); returns the base URL to call.</summary>
        public string Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            string url = "http://127.0.0.1:" + port + "/v1";
            listener.Prefixes.Add(url + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
            return url;
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream)) body = reader.ReadToEnd();
                int code;
                string text;
                lock (Gate) text = Answer(ctx.Request, body, out code);
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                // A client that went away, or a request the listener answered itself, gets nothing.
                try
                {
                    ctx.Response.StatusCode = code;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (ObjectDisposedException) { }
                catch (HttpListenerException) { }
            }
        }

        string Answer(HttpListenerRequest req, string body, out int code)
        {
            if (req.Headers["Authorization"] != "Bearer " + apiKey) return Fail(401, "missing or wrong API key", out code);
            string idem = req.HttpMethod == "POST" ? req.Headers["Idempotency-Key"] : null;
            KeyValuePair<int, string> first;
            if (idem != null && replies.TryGetValue(idem, out first)) { code = first.Key; return first.Value; }
            var query = new Dictionary<string, string>();
            foreach (string pair in req.Url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                query[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            string[] path = req.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Skip(1)
                .Select(Uri.UnescapeDataString).ToArray();
            string text;
            try { text = Route(req.HttpMethod + " " + string.Join("/", path.Select((p, i) => i == 1 ? "{id}" : p)), path, query, body, out code); }
            catch (Exception e) { text = Fail(400, "malformed request: " + e.Message, out code); }
            if (idem != null) replies[idem] = new KeyValuePair<int, string>(code, text);
            return text;
        }

        string Route(string route, string[] path, Dictionary<string, string> query, string body, out int code)
        {
            string account;
            query.TryGetValue("account_id", out account);
            switch (route)
            {
                case "GET accounts": return Ok(Accounts, out code);
                case "GET markets": return Ok(Markets, out code);
                case "GET markets/{id}/quote":
                    object quote;
                    return Quotes.TryGetValue(path[1], out quote) ? Ok(quote, out code) : Fail(404, "no such market", out code);
                case "GET positions": return Ok(Positions.Where(p => Str(p, "account_id") == account).ToList(), out code);
                case "GET orders":
                    string status, limit;
                    query.TryGetValue("status", out status);
                    var rows = Orders.Where(o => Str(o, "account_id") == account && (status == null || Str(o, "status") == status));
                    return Ok(query.TryGetValue("limit", out limit) ? rows.Take(int.Parse(limit)).ToList() : rows.ToList(), out code);
                case "POST orders": return Place(Parse(body), out code);
                case "PUT positions/{id}/exit-orders": return ModifyExits(path[1], Parse(body), out code);
                case "POST positions/{id}/close": return Close(path[1], out code);
            }
            return Fail(404, "no such route", out code);
        }

        /// <summary>
        /// Fills a market order at the quote (a buy at the ask, a sell at the bid), opens its
        /// position and the position's reduce-only stop and take-profit.
        /// </summary>
        string Place(Dictionary<string, object> o, out int code)
        {
            var acct = Accounts.FirstOrDefault(a => Str(a, "id") == Str(o, "account_id"));
            if (acct == null) return Fail(404, "no such account", out code);
            if (Str(acct, "status") != "active") return Fail(422, "account " + Str(acct, "id") + " is " + Str(acct, "status"), out code);
            var mkt = Markets.FirstOrDefault(m => Str(m, "market_id") == Str(o, "market_id"));
            if (mkt == null) return Fail(404, "no such market", out code);
            if (!(bool)mkt["trading_enabled"] || (bool)mkt["reduce_only"]) return Fail(422, "market does not take new positions", out code);
            string side = Str(o, "side");
            if ((side != "buy" && side != "sell") || Str(o, "type") != "market") return Fail(422, "only market buy or sell orders", out code);
            double size = Num(o, "size"), leverage = Num(o, "leverage");
            var quote = (Dictionary<string, object>)Quotes[Str(mkt, "market_id")];
            double price = Num(quote, side == "buy" ? "ask" : "bid");
            if (size < Num(mkt, "min_size") || size != Math.Round(size, (int)Num(mkt, "size_decimals")))
                return Fail(422, "size " + size + " is under the minimum or has too many decimals", out code);
            if (size * price < Num(mkt, "min_notional")) return Fail(422, "order value is under the minimum", out code);
            if (leverage < 1 || leverage > Num(mkt, "max_leverage")) return Fail(422, "leverage out of range", out code);

            string posId = NewId("pos"), orderId = NewId("ord"), exitSide = side == "buy" ? "sell" : "buy";
            Positions.Add(new Dictionary<string, object> { { "id", posId }, { "account_id", Str(acct, "id") },
                { "market_id", Str(mkt, "market_id") }, { "status", "open" }, { "side", side == "buy" ? "long" : "short" },
                { "size", size }, { "entry_price", price } });
            var reply = new Dictionary<string, object> { { "id", orderId }, { "client_order_id", Str(o, "client_order_id") },
                { "status", "filled" }, { "position_id", posId } };
            Orders.Add(new Dictionary<string, object>(reply) { { "account_id", Str(acct, "id") }, { "market_id", Str(mkt, "market_id") },
                { "type", "market" }, { "side", side }, { "size", size }, { "fill_price", price } });
            foreach (var exit in new[] { new[] { "stop_loss_price", "stop_market", "stop_loss", "trigger_price" },
                                         new[] { "take_profit_price", "limit", "take_profit", "limit_price" } })
                if (o.ContainsKey(exit[0]))
                    Orders.Add(new Dictionary<string, object> { { "id", NewId("ord") }, { "account_id", Str(acct, "id") },
                        { "market_id", Str(mkt, "market_id") }, { "type", exit[1] }, { "bracket_role", exit[2] }, { "side", exitSide },
                        { "reduce_only", true }, { "target_position_id", posId }, { exit[3], Num(o, exit[0]) }, { "size", size },
                        { "status", "working" } });
            code = 201;
            return Data(reply);
        }

        /// <summary>
        /// Applies modify operations to a position's working exit orders, only while the caller's
        /// snapshot (position size and every order's id, price and size) matches the venue's.
        /// </summary>
        string ModifyExits(string posId, Dictionary<string, object> req, out int code)
        {
            var pos = Positions.FirstOrDefault(p => Str(p, "id") == posId);
            if (pos == null) return Fail(404, "no such position", out code);
            var working = Exits(posId);
            var expected = Items(req, "expected_orders");
            bool same = Str(pos, "status") == "open" && Num(req, "expected_position_size") == Num(pos, "size")
                && expected.Count == working.Count
                && expected.All(e => working.Any(w => Str(w, "id") == Str(e, "order_id")
                    && Num(w, PriceKey(w)) == Num(e, "price") && Num(w, "size") == Num(e, "size")));
            if (!same) return Fail(409, "the position or its exit orders have changed", out code);
            var ops = Items(req, "operations");
            foreach (var op in ops)
                if (Str(op, "kind") != "modify" || !working.Any(w => Str(w, "id") == Str(op, "order_id")) || Num(op, "price") <= 0)
                    return Fail(422, "only modify operations on this position's working orders, with a price", out code);
            foreach (var op in ops)
            {
                var order = working.First(w => Str(w, "id") == Str(op, "order_id"));
                order[PriceKey(order)] = Num(op, "price");
            }
            code = 200;
            return Data(new Dictionary<string, object> { { "position_id", posId }, { "orders", working } });
        }

        /// <summary>Closes an open position and cancels its working exit orders.</summary>
        string Close(string posId, out int code)
        {
            var pos = Positions.FirstOrDefault(p => Str(p, "id") == posId);
            if (pos == null) return Fail(404, "no such position", out code);
            if (Str(pos, "status") != "open") return Fail(409, "position is already closed", out code);
            pos["status"] = "closed";
            foreach (var o in Exits(posId)) o["status"] = "cancelled";
            code = 200;
            return Data(pos);
        }

        List<Dictionary<string, object>> Exits(string posId)
        {
            return Orders.Where(o => Str(o, "target_position_id") == posId && Str(o, "status") == "working").ToList();
        }

        static string PriceKey(Dictionary<string, object> order)
        {
            return order.ContainsKey("trigger_price") ? "trigger_price" : "limit_price";
        }

        string NewId(string kind) { return kind + "-" + (++lastId).ToString(CultureInfo.InvariantCulture); }

        Dictionary<string, object> Parse(string body)
        {
            var parsed = json.DeserializeObject(body) as Dictionary<string, object>;
            if (parsed == null) throw new ArgumentException("the body is not a JSON object");
            return parsed;
        }

        static List<Dictionary<string, object>> Rows(object list)
        {
            return ((IEnumerable)list).Cast<Dictionary<string, object>>().ToList();
        }

        static List<Dictionary<string, object>> Items(Dictionary<string, object> d, string key)
        {
            object list;
            return d.TryGetValue(key, out list) && list is IEnumerable ? Rows(list) : new List<Dictionary<string, object>>();
        }

        static string Str(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : "";
        }

        static double Num(Dictionary<string, object> d, string key)
        {
            object v;
            return d.TryGetValue(key, out v) && v != null ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : 0;
        }

        string Ok(object data, out int code) { code = 200; return Data(data); }

        string Data(object data) { return json.Serialize(new Dictionary<string, object> { { "data", data } }); }

        string Fail(int status, string message, out int code)
        {
            code = status;
            return json.Serialize(new Dictionary<string, object> { { "error", message } });
        }
    }
}
