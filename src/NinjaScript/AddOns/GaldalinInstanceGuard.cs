/*
 * Maps each product|account|instrument key to the token that claimed it, shared by every caller in
 * the process. Callers build a key with Key, claim it with TryAcquire, may check IsHeldBy, and
 * free it with Release using the same token.
 */
using System;
using System.Collections.Generic;

namespace NinjaTrader.NinjaScript.AddOns
{
    /// <summary>
    /// GALDALIN Institutional Suite — static AddOn so every copy of these indicators/strategies
    /// shares ONE instance registry.
    /// Ownership = a per-session GUID token; only the owner may release its claim.
    /// </summary>
    public static class GaldalinInstanceGuard
    {
        public const string Version = "1.00";

        /// <summary>
        /// Every access to owners takes this lock, so a lookup and the insert or removal after it
        /// act as one step.
        /// </summary>
        private static readonly object gate = new object();
        private static readonly Dictionary<string, Owner> owners =
            new Dictionary<string, Owner>(StringComparer.Ordinal);

        private sealed class Owner
        {
            public string Token;
            public string Label;
            public DateTime Since;
        }

        /// <summary>
        /// Parts are joined with bare pipes, so ("P","A|B","C") and ("P","A","B|C") both give
        /// "P|A|B|C".
        /// </summary>
        public static string Key(string product, string account, string instrument)
        { return product + "|" + account + "|" + instrument; }

        public static bool TryAcquire(string key, string token, string label, out string holder)
        {
            holder = "";
            if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(token))
            {
                holder = "(invalid key or token)";
                return false;
            }
            lock (gate)
            {
                Owner o;
                if (owners.TryGetValue(key, out o))
                {
                    if (o.Token == token) return true; // idempotent re-entry, same session
                    // On refusal, holder names the current owner and its claim time in local time.
                    holder = o.Label + " (live since " + o.Since.ToString("yyyy-MM-dd HH:mm:ss") + ")";
                    return false;
                }
                // The first claim wins, and a null label is stored as an empty string.
                owners[key] = new Owner { Token = token, Label = label ?? "", Since = DateTime.Now };
                return true;
            }
        }

        /// <summary>Release ONLY if this token owns the key (so a late/aborted second
        /// instance can never free the running one).</summary>
        public static bool Release(string key, string token)
        {
            if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(token)) return false;
            lock (gate)
            {
                Owner o;
                // A missing key or another token's claim leaves the map unchanged.
                if (!owners.TryGetValue(key, out o) || o.Token != token) return false;
                owners.Remove(key);
                return true;
            }
        }

        /// <summary>Is THIS token (still) the owner?</summary>
        public static bool IsHeldBy(string key, string token)
        {
            if (String.IsNullOrEmpty(key)) return false;
            lock (gate)
            {
                Owner o;
                // A null token never matches, because TryAcquire only stores non-empty tokens.
                return owners.TryGetValue(key, out o) && o.Token == token;
            }
        }
    }
}
