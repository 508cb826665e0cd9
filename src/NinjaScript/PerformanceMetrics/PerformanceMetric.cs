#region Using declarations
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using NinjaTrader.Cbi;
using NinjaTrader.NinjaScript;
#endregion

namespace NinjaTrader.NinjaScript.PerformanceMetrics
{
    /// <summary>
    /// Declares a metric with no members, so all of its behaviour comes from PerformanceMetricBase.
    /// </summary>
    public class PerformanceMetric : PerformanceMetricBase
    {
    }
}
