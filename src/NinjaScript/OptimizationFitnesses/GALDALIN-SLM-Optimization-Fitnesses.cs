/*
 * Scores optimizer runs by net profit divided by percentage drawdown, in two variants that differ
 * only in the minimum trade count. The optimizer calls OnCalculatePerformanceValue for each
 * parameter set and reads Value. Runs with too few trades or no profit score zero, so they rank
 * below every profitable one. Each variant sets its display name during SetDefaults.
 */
#region Using declarations
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
#endregion

namespace NinjaTrader.NinjaScript.OptimizationFitnesses
{
    // Profit / max drawdown, gated at 150 total trades.
    public class GALDALINProfitOverDrawdown : OptimizationFitness
    {
        public const int    MinTrades = 150;
        public const double MinDdPct  = 0.05; // floor on %-drawdown so a zero drawdown cannot manufacture infinity

        protected override void OnCalculatePerformanceValue(StrategyBase strategy)
        {
            TradeCollection trades = strategy.SystemPerformance.AllTrades;
            // Gross loss is added to gross profit, so when the loss carries a negative sign the
            // sum is the net result.
            double profit = trades.TradesPerformance.GrossProfit + trades.TradesPerformance.GrossLoss;
            // Negated and scaled to percent, so a drawdown of -0.08 gives 8.
            double ddPct  = -trades.TradesPerformance.Percent.Drawdown * 100;

            if (trades.TradesCount < MinTrades || profit <= 0)
            {
                Value = 0;
                return;
            }

            // For example, a profit of 4000 over an 8 percent drawdown scores 500, and a run with
            // no drawdown divides by the 0.05 floor, so 4000 scores 80000.
            Value = profit / Math.Max(MinDdPct, ddPct);
        }

        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
                Name = "GALDALIN profit / drawdown";
        }
    }

    // Same metric, lower-sample tier (50 trades).
    public class GALDALINProfitOverDrawdown50 : OptimizationFitness
    {
        public const int MinTrades = 50;

        protected override void OnCalculatePerformanceValue(StrategyBase strategy)
        {
            TradeCollection trades = strategy.SystemPerformance.AllTrades;
            double profit = trades.TradesPerformance.GrossProfit + trades.TradesPerformance.GrossLoss;
            double ddPct  = -trades.TradesPerformance.Percent.Drawdown * 100;

            if (trades.TradesCount < MinTrades || profit <= 0)
            {
                Value = 0;
                return;
            }

            Value = profit / Math.Max(GALDALINProfitOverDrawdown.MinDdPct, ddPct);
        }

        protected override void OnStateChange()
        {
            if (State == State.SetDefaults)
                Name = "GALDALIN profit / drawdown (50 trades)";
        }
    }
}
