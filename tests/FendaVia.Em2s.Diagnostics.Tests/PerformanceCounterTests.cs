/*
 * Checks the performance counter helpers on dummy counters and, through
 * WindowsPerformanceCounterFactory, on the in-process PerformanceCounter and category types.
 * Categories are process-wide and Create refuses a name that is already installed. For that
 * reason, each test that installs a category uses its own name.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace FendaVia.Em2s.Diagnostics.Tests;

public class PerformanceCounterTests
{
    private static readonly PerformanceCounterDescription Description = new PerformanceCounterDescription("Category", "Counter", "Help.", PerformanceCounterType.NumberOfItems64);

    [Fact]
    public void Extensions_ChangeTheRawValue()
    {
        var counter = new DummyPerformanceCounter(Description);

        counter.Increment();
        counter.IncrementBy(10);
        counter.Decrement();
        counter.DecrementBy(3);
        // 1 + 10 - 1 - 3 = 7.
        Assert.Equal(7, counter.RawValue);

        counter.Reset();
        Assert.Equal(0, counter.RawValue);
    }

    [Fact]
    public void AveragePerformanceCounter_AdvancesItsBaseOnEachWrite()
    {
        var total = new DummyPerformanceCounter(Description);
        var samples = new DummyPerformanceCounter(Description);
        // Each write adds to the total and advances the sample count by one, so 30 + 50 gives 80
        // over 2 samples; reading RawValue leaves the count at 2.
        var average = new AveragePerformanceCounter(total, samples);

        average.IncrementBy(30);
        average.IncrementBy(50);
        _ = average.RawValue;

        Assert.Equal((80, 2), (total.RawValue, samples.RawValue));
    }

    [Fact]
    public void StopwatchScope_AddsTheElapsedTicksOnce()
    {
        var counter = new DummyPerformanceCounter(Description);
        var scope = new PerformanceCounterStopwatchScope(counter);
        Thread.Sleep(5);

        scope.Dispose();
        long elapsed = counter.RawValue;
        scope.Dispose();

        // Frequency * 5 / 1000 is 5 ms in Stopwatch ticks; the second Dispose must not add again,
        // so the value stays the same.
        Assert.True(elapsed >= Stopwatch.Frequency * 5 / 1000);
        Assert.Equal(elapsed, counter.RawValue);
    }

    [Fact]
    public void FormatInstanceName_MapsTheCharactersThatInstanceNamesCannotHold()
    {
        // Parentheses become square brackets, and '/', '#' and '\' become underscores.
        Assert.Equal("a[b]_c_1_d", PerformanceCounterHelper.FormatInstanceName("a(b)/c#1\\d"));
    }

    [Fact]
    public void Helper_WithoutAFactory_GivesADummyCounterAndRefusesANewSite()
    {
        // TryGetService returns null here, so no factory is found.
        var application = new Application(null);

        Assert.IsType<DummyPerformanceCounter>(PerformanceCounterHelper.Create(application, Description));
        Assert.IsType<DummyPerformanceCounter>(PerformanceCounterHelper.Create(application, Description, new SiteApplication { Name = "Saved" }));
        // Without a factory a saved site still gets a dummy counter, but a new site is refused.
        Assert.Throws<ArgumentException>(() => PerformanceCounterHelper.Create(application, Description, new SiteApplication { Name = "New", IsNew = true }));
    }

    [Fact]
    public void WindowsFactory_GivesAWritableCounterSharedByItsInstance()
    {
        var installed = new PerformanceCounterDescription("Installed", "Items", "Help.", PerformanceCounterType.NumberOfItems64);
        PerformanceCounterCategory.Create("Installed", "Help.", PerformanceCounterCategoryType.MultiInstance, "Items", "Help.");
        var factory = new WindowsPerformanceCounterFactory();

        IPerformanceCounter counter = factory.Create(installed, "One");
        counter.Increment();
        counter.IncrementBy(5);
        counter.Decrement();
        // 1 + 5 - 1 = 5, read through a second counter on the same instance, which shares the
        // value.
        Assert.Equal(("Items", 5), (counter.Name, factory.Create(installed, "One").RawValue));
        counter.Reset();
        // Reset reaches the shared value, as a read-only counter on the same instance shows.
        Assert.Equal(0, new PerformanceCounter("Installed", "Items", "One", true).RawValue);

        // A category that isn't installed, or a counter missing from an installed category, gives
        // a dummy rather than an exception.
        Assert.IsType<DummyPerformanceCounter>(factory.Create(Description, "One"));
        Assert.IsType<DummyPerformanceCounter>(factory.Create(new PerformanceCounterDescription("Installed", "Missing", "Help.", PerformanceCounterType.NumberOfItems64), "One"));

        counter.Dispose();
        // The underlying PerformanceCounter's Dispose does nothing, so the refusal after Dispose
        // comes from the counter that the factory returns.
        Assert.Throws<ObjectDisposedException>(() => counter.RawValue = 1);
    }

    [Fact]
    public void Helper_WithTheWindowsFactory_NamesTheInstanceAfterTheDomainAndTheSite()
    {
        var sites = new PerformanceCounterDescription("Sites", "Requests", "Help.", PerformanceCounterType.NumberOfItems64);
        PerformanceCounterCategory.Create("Sites", "Help.", PerformanceCounterCategoryType.MultiInstance, "Requests", "Help.");
        var application = new Application(new WindowsPerformanceCounterFactory());
        string domain = AppDomain.CurrentDomain.FriendlyName;

        PerformanceCounterHelper.Create(application, sites).IncrementBy(2);
        PerformanceCounterHelper.Create(application, sites, new SiteApplication { Name = "Main" }).IncrementBy(3);

        Assert.Equal(2, new PerformanceCounter("Sites", "Requests", domain, true).RawValue);
        // Without a site, the instance is named after the domain's friendly name; with a site, " -
        // " and the site name are appended.
        Assert.Equal(3, new PerformanceCounter("Sites", "Requests", domain + " - Main", true).RawValue);
    }

    /// <summary>
    /// Returns the given factory when it is of the requested type; otherwise returns null.
    /// </summary>
    private sealed class Application(IPerformanceCounterFactory factory) : IApplication
    {
        public T TryGetService<T>()
            where T : class => factory as T;
    }
}
