/*
 * Holds the record of one mirrored trade, with state and note kept in volatile fields so other
 * threads can read them without taking a lock. Status changes go through To, which also latches
 * EverOwned when the trade reaches Owned.
 */
using System.Threading.Tasks;
using NinjaTrader.NinjaScript.Strategies;

namespace NinjaTrader.NinjaScript.AddOns
{
    public sealed class GaldalinPerpsTrade
    {
        internal readonly object Gate = new object();
        private volatile GaldalinBridgeState state;
        public GaldalinBridgeState State { get { return state; } }
        private volatile string note = "";
        public string Note { get { return note; } internal set { note = value ?? ""; } }
        public string Instrument, Coin, Cid, AccountId, MarketId, PositionId;
        public int Dir, Leverage;
        public int CloseAttempts, Deferred;
        public string OwnershipBasis = "", CloseWhy = "";
        public volatile bool CloseWanted;
        public double ChartEntry, ChartTarget, InitialStop, DesiredStop, PerpEntry;
        /// <summary>
        /// Comparisons with NaN are always false, so it never matches a real price until assigned.
        /// </summary>
        public double ConfirmedStop = double.NaN;
        internal volatile bool InFlight;
        internal GaldalinPerpsMode Mode;
        internal string AccountArg;
        internal string Body;
        internal string OrderText;
        internal double Size, Qty, StopDist, TargetDist;
        public Task LastOp;
        /// <summary>
        /// Reads state into a local once, so all four checks see the same value even if To runs on
        /// another thread at the same time.
        /// </summary>
        public bool Terminal { get { GaldalinBridgeState s = state; return s == GaldalinBridgeState.Flat || s == GaldalinBridgeState.Skipped || s == GaldalinBridgeState.Rejected || s == GaldalinBridgeState.DryRun; } }
        public bool EverOwned { get; private set; }  // first verified position ever
        /// <summary>
        /// State is written before Note, so a reader can briefly see the new state with the old
        /// note. Nothing here clears EverOwned.
        /// </summary>
        internal void To(GaldalinBridgeState s, string why) { state = s; Note = why;
            if (s == GaldalinBridgeState.Owned) EverOwned = true; }
        /// <summary>
        /// A null Cid shows as "(no id)" and the position part is left out when PositionId is null.
        /// </summary>
        public string Line() { return (Cid ?? "(no id)") + " " + state.ToString() + (PositionId != null ? " pos " + PositionId : "") + " - " + Note; }
    }
}
