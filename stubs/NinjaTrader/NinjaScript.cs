/*
 * Stand-in for the NinjaTrader 8 host's script bases (not the real host): plain values that the
 * caller sets, and the host's part of calling a script, public so that a run or a test can play it:
 * SetState moves a script to a State and Calculate has a fitness score a strategy.
 */
using NinjaTrader.Cbi;

namespace NinjaTrader.NinjaScript
{
    public enum State
    {
        SetDefaults
    }

    public abstract class NinjaScriptBase
    {
        public string Name { get; set; }
        public State State { get; private set; }

        protected virtual void OnStateChange() { }

        /// <summary>The host's part: moves the script to a state, then tells it.</summary>
        public void SetState(State state)
        {
            State = state;
            OnStateChange();
        }
    }

    public abstract class OptimizationFitness : NinjaScriptBase
    {
        public double Value { get; set; }

        protected abstract void OnCalculatePerformanceValue(StrategyBase strategy);

        /// <summary>The host's part: the optimizer has the fitness score one run.</summary>
        public void Calculate(StrategyBase strategy)
        {
            OnCalculatePerformanceValue(strategy);
        }
    }

    public class StrategyBase : NinjaScriptBase
    {
        public SystemPerformance SystemPerformance { get; } = new SystemPerformance();
    }

    public abstract class PerformanceMetricBase : NinjaScriptBase
    {
    }
}
