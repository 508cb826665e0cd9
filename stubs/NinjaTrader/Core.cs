/*
 * Stand-in for the NinjaTrader 8 host's core services (not the real host): the user-data folder
 * that add-ons keep their files under, and the enum converter the host's own enums name.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace NinjaTrader.Core
{
    public static class Globals
    {
        /// <summary>
        /// The host's user-data folder; a run or a test points it at a folder of its own.
        /// </summary>
        public static string UserDataDir { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NinjaTrader 8");
    }

    /// <summary>
    /// Shows an enum's values as their names, as the framework's EnumConverter does.
    /// </summary>
    public class CoreEnumConverter : EnumConverter
    {
        public CoreEnumConverter(Type type) : base(type) { }
    }
}
