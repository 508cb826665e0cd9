/*
 * Checks that TextPosition and TextPositionFine use ResourceEnumConverter and that their values
 * convert to and from Resource strings in both directions. It also checks that ChartMarkerSize
 * keeps the host's CoreEnumConverter and that no public static string on Resource is null or
 * empty.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using NinjaTrader.Core;
using NinjaTrader.Custom;
using NinjaTrader.NinjaScript.DrawingTools;
using Xunit;

public class ResourceTests
{
    [Fact]
    public void Text_positions_show_their_resource_strings()
    {
        var converter = TypeDescriptor.GetConverter(typeof(TextPosition));
        Assert.IsType<ResourceEnumConverter>(converter);
        Assert.Equal(Resource.TextPosition_BottomLeft, converter.ConvertToString(TextPosition.BottomLeft));
        // Converting the display string back must return the same enum value, so that the value
        // shown can be parsed again.
        Assert.Equal(TextPosition.BottomLeft, converter.ConvertFromString(Resource.TextPosition_BottomLeft));

        var fine = TypeDescriptor.GetConverter(typeof(TextPositionFine));
        Assert.IsType<ResourceEnumConverter>(fine);
        Assert.Equal(Resource.TextPositionFine_TopMiddle, fine.ConvertToString(TextPositionFine.TopMiddle));
        Assert.Equal(TextPositionFine.TopMiddle, fine.ConvertFromString(Resource.TextPositionFine_TopMiddle));
    }

    [Fact]
    public void Chart_marker_size_uses_the_host_converter()
    {
        Assert.IsType<CoreEnumConverter>(TypeDescriptor.GetConverter(typeof(ChartMarkerSize)));
    }

    [Fact]
    public void Every_resource_string_has_text()
    {
        // Static properties are read with a null target. Only string properties are checked, and
        // the names of any empty ones are collected.
        var empty = typeof(Resource).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
            .Select(p => p.Name).ToList();
        // Asserting on the list of names makes a failure show which resource strings are empty.
        Assert.Empty(empty);
    }
}
