/*
 * Stand-in for the NinjaTrader 8 host (not the real host): src/ names these namespaces in its
 * using-directives and uses nothing in them, so each holds one empty type so that it exists.
 */
namespace NinjaTrader.Data { public static class NamespaceMarker { } }
namespace NinjaTrader.Gui { public static class NamespaceMarker { } }
namespace NinjaTrader.Gui.Chart { public static class NamespaceMarker { } }
namespace NinjaTrader.Gui.SuperDom { public static class NamespaceMarker { } }
namespace NinjaTrader.Gui.Tools { public static class NamespaceMarker { } }
namespace NinjaTrader.NinjaScript.Strategies { public static class NamespaceMarker { } }
namespace NinjaTrader.NinjaScript.SuperDomColumns { public static class NamespaceMarker { } }
