/*
 * Stand-in for the NinjaTrader 8 host's trade figures (not the real host): plain values that the
 * caller sets, with no trading logic behind them.
 */
namespace NinjaTrader.Cbi
{
    public class SystemPerformance
    {
        public TradeCollection AllTrades { get; } = new TradeCollection();
    }

    public class TradeCollection
    {
        public int TradesCount { get; set; }
        public TradesPerformance TradesPerformance { get; } = new TradesPerformance();
    }

    public class TradesPerformance
    {
        public double GrossProfit { get; set; }
        /// <summary>A negative number, or zero.</summary>
        public double GrossLoss { get; set; }
        public TradesPerformanceValues Percent { get; } = new TradesPerformanceValues();
    }

    public class TradesPerformanceValues
    {
        /// <summary>The largest drawdown as a negative fraction: -0.08 is 8 percent.</summary>
        public double Drawdown { get; set; }
    }
}
