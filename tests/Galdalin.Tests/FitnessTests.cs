/*
 * Tests for the two GALDALIN optimization fitness types and a performance metric. The fitness
 * tests build a fitness by reflection, put it through SetDefaults, feed it a bare StrategyBase
 * whose AllTrades figures are set by hand, and check the Value that Calculate leaves behind. The
 * rows test each type at its minimum trade count, at one trade below it, with zero or negative net
 * profit, and with zero drawdown.
 */
using System;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.OptimizationFitnesses;
using NinjaTrader.NinjaScript.PerformanceMetrics;
using Xunit;

public class FitnessTests
{
    /// <summary>
    /// Creates the fitness the way the host does, through its parameterless constructor.
    /// SetDefaults has to run before Name is read, since the naming test depends on it.
    /// </summary>
    static OptimizationFitness Make(Type type)
    {
        var fitness = (OptimizationFitness)Activator.CreateInstance(type);
        fitness.SetState(State.SetDefaults);
        return fitness;
    }

    [Theory]
    [InlineData(typeof(GALDALINProfitOverDrawdown), "GALDALIN profit / drawdown")]
    [InlineData(typeof(GALDALINProfitOverDrawdown50), "GALDALIN profit / drawdown (50 trades)")]
    public void Fitness_is_named_at_set_defaults(Type type, string name)
    {
        Assert.Equal(name, Make(type).Name);
    }

    // Profit is gross profit plus the (negative) gross loss; the drawdown is a negative fraction.
    [Theory]
    [InlineData(typeof(GALDALINProfitOverDrawdown), 150, 6000, -2000, -0.08, 500)]
    [InlineData(typeof(GALDALINProfitOverDrawdown), 149, 6000, -2000, -0.08, 0)]
    [InlineData(typeof(GALDALINProfitOverDrawdown), 200, 2000, -2000, -0.08, 0)]
    [InlineData(typeof(GALDALINProfitOverDrawdown), 150, 4000, 0, 0, 80000)]
    [InlineData(typeof(GALDALINProfitOverDrawdown50), 50, 6000, -2000, -0.08, 500)]
    [InlineData(typeof(GALDALINProfitOverDrawdown50), 49, 6000, -2000, -0.08, 0)]
    [InlineData(typeof(GALDALINProfitOverDrawdown50), 60, 1000, -3000, -0.08, 0)]
    [InlineData(typeof(GALDALINProfitOverDrawdown50), 50, 4000, 0, 0, 80000)]
    public void Fitness_scores_a_run(Type type, int trades, double grossProfit, double grossLoss, double drawdown, double score)
    {
        var fitness = Make(type);
        var strategy = new StrategyBase();
        var all = strategy.SystemPerformance.AllTrades;
        all.TradesCount = trades;
        all.TradesPerformance.GrossProfit = grossProfit;
        all.TradesPerformance.GrossLoss = grossLoss;
        all.TradesPerformance.Percent.Drawdown = drawdown;
        // Seeds Value with -1, which no row expects, so a Calculate that never writes Value fails
        // the assert.
        fitness.Value = -1;
        fitness.Calculate(strategy);
        // Compares to six decimal places, so a division that lands a tiny amount off still passes.
        Assert.Equal(score, fitness.Value, 6);
    }

    [Fact]
    public void Performance_metric_can_be_created_by_the_host()
    {
        // Only checks that a parameterless constructor exists and that the type derives from
        // PerformanceMetricBase.
        Assert.IsAssignableFrom<PerformanceMetricBase>(Activator.CreateInstance(typeof(PerformanceMetric)));
    }
}
