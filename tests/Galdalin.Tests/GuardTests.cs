/*
 * Tests the static GaldalinInstanceGuard, where a key made of three parts joined by '|' can be
 * held by only one token at a time. A token may acquire the same key again, other tokens are
 * refused and told who holds it, and only the holder can release. Empty or null keys and tokens
 * are always refused.
 */
using System;
using System.Text.RegularExpressions;
using NinjaTrader.NinjaScript.AddOns;
using Xunit;

public class GuardTests
{
    [Fact]
    public void Guard_lets_one_token_hold_a_key_and_only_it_release()
    {
        // The Guid keeps this key unique, so guard state shared with other tests cannot collide
        // with it.
        string key = GaldalinInstanceGuard.Key("SLM", "Sim101", "BTCUSD " + Guid.NewGuid());
        string holder;
        Assert.True(GaldalinInstanceGuard.TryAcquire(key, "t1", "chart 1", out holder));
        // Acquiring again with the same token succeeds rather than blocking itself.
        Assert.True(GaldalinInstanceGuard.TryAcquire(key, "t1", "chart 1", out holder));
        Assert.False(GaldalinInstanceGuard.TryAcquire(key, "t2", "chart 2", out holder));
        // When refused, the caller receives the holder's label plus the local time the hold began,
        // down to seconds.
        Assert.Matches(new Regex(@"^chart 1 \(live since \d{4}-\d\d-\d\d \d\d:\d\d:\d\d\)$"), holder);
        Assert.True(GaldalinInstanceGuard.IsHeldBy(key, "t1"));
        Assert.False(GaldalinInstanceGuard.IsHeldBy(key, "t2"));

        // A release by a token that does not hold the key returns false and keeps the existing
        // hold.
        Assert.False(GaldalinInstanceGuard.Release(key, "t2"));
        Assert.True(GaldalinInstanceGuard.IsHeldBy(key, "t1"));
        Assert.True(GaldalinInstanceGuard.Release(key, "t1"));
        Assert.False(GaldalinInstanceGuard.IsHeldBy(key, "t1"));
        Assert.False(GaldalinInstanceGuard.Release(key, "t1"));
        Assert.True(GaldalinInstanceGuard.TryAcquire(key, "t2", "chart 2", out holder));
        // Releasing at the end leaves the static guard empty for other tests.
        Assert.True(GaldalinInstanceGuard.Release(key, "t2"));
    }

    [Fact]
    public void Guard_refuses_an_empty_key_or_token()
    {
        string holder;
        Assert.Equal("P|A|I", GaldalinInstanceGuard.Key("P", "A", "I"));
        Assert.False(GaldalinInstanceGuard.TryAcquire("", "t1", "x", out holder));
        // Invalid input still sets holder, to a fixed marker.
        Assert.Equal("(invalid key or token)", holder);
        Assert.False(GaldalinInstanceGuard.TryAcquire("P|A|I", null, "x", out holder));
        Assert.False(GaldalinInstanceGuard.IsHeldBy("", "t1"));
        Assert.False(GaldalinInstanceGuard.Release("P|A|I", ""));
    }
}
