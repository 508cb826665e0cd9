/*
 * Holds only enum declarations and no logic. The top-level enums sit in the global namespace and
 * the rest in the DrawingTools and AddOns namespaces. Every enum starts at zero, so an unassigned
 * field takes its first member.
 */
#region Using declarations
using NinjaTrader.Cbi;
using NinjaTrader.Core;
using NinjaTrader.Data;
using NinjaTrader.Gui;
using NinjaTrader.Gui.Chart;
using NinjaTrader.Gui.SuperDom;
using NinjaTrader.NinjaScript;
using NinjaTrader.Gui.Tools;
using SharpDX;
using SharpDX.DirectWrite;
using SharpDX.Direct2D1;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows.Threading;
using NinjaTrader.NinjaScript.DrawingTools;
using NinjaTrader.NinjaScript.SuperDomColumns;
#endregion

// Settings enums at file scope so other NinjaScript files can name the types directly.
public enum GaldalinEntryMode
{
    ConfirmationClose,
    FirstTouch
}

// Overlay position on the chart. TopRight is the default position.
public enum GaldalinPanelPos { TopRight, TopLeft, BottomRight, BottomLeft }

/// <summary>
/// KeepAsBreaker is member zero, so it is the value of an unassigned field.
/// </summary>
public enum GaldalinSdBroken
{
    KeepAsBreaker,
    Delete,
    LeaveOnChart
}

/// <summary>
/// Shares the names EntryGap and HigherTimeframeGaps with GaldalinSlmGapSource but not their
/// ordinals: HigherTimeframeGaps is 3 here and 1 there, so converting between the two by int would
/// not match by name.
/// </summary>
public enum GaldalinSlmEngine
{
    EntryGap,
    Htf,
    Both,
    HigherTimeframeGaps
}

public enum GaldalinSlmGapSource
{
    EntryGap,
    HigherTimeframeGaps
}

public enum GaldalinSlmHtfKeep
{
    Newer,
    Larger,
    Both
}

public enum GaldalinSlmSameBar
{
    M1,
    Stop,
    Target
}

public enum GaldalinSlmSessTz
{
    Chart,
    Utc,
    London,
    NewYork
}

/// <summary>
/// A two-member enum is used here rather than a bool; Off is zero and so is the default.
/// </summary>
public enum GaldalinTagFix
{
    Off,
    On
}

// Value order pins the persisted ints: 0 Tiny, 1 Small, 2 Normal, 3 Large, 4 Huge.
public enum GaldalinTextSize
{
    Tiny,
    Small,
    Normal,
    Large,
    Huge
}

namespace NinjaTrader.NinjaScript.DrawingTools
{
    // Ordinal order is the persisted value: ExtraSmall 0, Small 1, Medium 2, Large 3, ExtraLarge 4.
    [TypeConverter(typeof(NinjaTrader.Core.CoreEnumConverter))]
    public enum ChartMarkerSize
    {
        ExtraSmall,
        Small,
        Medium,
        Large,
        ExtraLarge
    }

    /// <summary>
    /// Internal, so only code in the same compiled assembly can name it.
    /// </summary>
    internal enum RegionHighlightMode
    {
        Time,
        Price
    }

    /// <summary>
    /// The converter is given by type name, so it is resolved at run time rather than referenced at
    /// compile time.
    /// </summary>
    [TypeConverter("NinjaTrader.Custom.ResourceEnumConverter")]
    public enum TextPosition
    {
        BottomLeft,
        BottomRight,
        Center,
        TopLeft,
        TopRight
    }

    [TypeConverter("NinjaTrader.Custom.ResourceEnumConverter")]
    public enum TextPositionFine
    {
        BottomLeft,
        BottomMiddle,
        BottomRight,
        MiddleLeft,
        MiddleRight,
        TopLeft,
        TopMiddle,
        TopRight
    }
}

namespace NinjaTrader.NinjaScript.AddOns
{
    public enum GaldalinBridgeState
    {
        EntryPending,
        Uncertain,
        Owned,
        ExitPending,
        Flat,
        Skipped,
        Rejected,
        DryRun,
        Mismatch
    }

    /// <summary>
    /// Off is zero, so an unassigned mode field stays Off.
    /// </summary>
    public enum GaldalinPerpsMode
    {
        Off,
        DryRun,
        Live
    }
}
