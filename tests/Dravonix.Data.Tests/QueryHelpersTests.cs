/*
 * Checks two query helpers that run without a database. QueryPerformanceLogger keeps running stats
 * per query name, ranks slow queries by threshold and count, resets, and must not lose counts
 * under heavy parallel logging. QueryableExtensions times a query and logs it at Debug or Warning,
 * warns on result sets above 10,000 items, and logs a failure at Error before rethrowing the same
 * exception.
 */
using Dravonix.Data.Extensions;
using Dravonix.Data.Monitoring;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Dravonix.Data.Tests;

public class QueryPerformanceLoggerTests
{
    [Fact]
    public void Logs_stats_per_query_tracks_slow_ones_and_resets()
    {
        var log = new QueryPerformanceLogger(NullLogger<QueryPerformanceLogger>.Instance);
        log.LogQuery("a", 10, 3);
        // Stats for "a" combine to 2 runs, 40 ms total, min 10, max 30 and 3 + 5 = 8 results.
        log.LogQuery("a", 30, 5);
        log.LogQuery("b", 100, 1);
        log.LogQuery("c", 101, 1);
        log.LogQuery("d", 300, 1);

        var a = log.GetQueryStats("a")!;
        Assert.Equal((2L, 40L, 10L, 30L, 8L), (a.TotalExecutions, a.TotalElapsedMs, a.MinElapsedMs, a.MaxElapsedMs, a.TotalResultCount));
        Assert.Equal(["a", "b", "c", "d"], log.GetAllStats().Keys.Order());
        // With the default threshold, c at 101 ms is slow but b at 100 ms is not; the slowest
        // comes first.
        Assert.Equal(["d", "c"], log.GetSlowQueries().Select(q => q.QueryName));
        Assert.Equal(["d"], log.GetSlowQueries(thresholdMs: 200).Select(q => q.QueryName));
        // topN 1 keeps only the slowest, d.
        Assert.Equal(["d"], log.GetSlowQueries(topN: 1).Select(q => q.QueryName));

        log.Reset();
        Assert.Null(log.GetQueryStats("a"));
        Assert.Empty(log.GetAllStats());
        Assert.Empty(log.GetSlowQueries());

        // Two million parallel calls on one name must all be counted exactly, so updates to a
        // single entry may not be lost under contention.
        Parallel.For(0, 2_000_000, _ => log.LogQuery("often", 1, 1));
        var often = log.GetQueryStats("often")!;
        Assert.Equal((2_000_000L, 2_000_000L, 2_000_000L), (often.TotalExecutions, often.TotalElapsedMs, often.TotalResultCount));
    }
}

public class QueryableExtensionsTests
{
    /// <summary>
    /// A test logger that records only each entry's level and exception, which is all the
    /// assertions check.
    /// </summary>
    private sealed class Recorder : ILogger
    {
        public List<(LogLevel Level, Exception? Error)> Entries { get; } = [];
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel level, EventId id, TState state, Exception? error, Func<TState, Exception?, string> format)
            => Entries.Add((level, error));
    }

    [Fact]
    public async Task Runs_a_query_with_timing_log_and_checks_result_size()
    {
        var log = new Recorder();
        Assert.Equal(42, await QueryableExtensions.ExecuteWithLoggingAsync(() => Task.FromResult(42), "fast", log));
        // A 20 ms delay against a 5 ms threshold is logged as a Warning; the fast call above gets
        // Debug.
        Assert.Equal(7, await QueryableExtensions.ExecuteWithLoggingAsync(async () => { await Task.Delay(20); return 7; }, "slow", log, 5));
        QueryableExtensions.ValidateResultSetSize(new List<int>(new int[10_000]), "fits", log);
        // 10,000 items log at Debug and 10,001 at Warning, so the limit is 10,000 inclusive.
        QueryableExtensions.ValidateResultSetSize(new List<int>(new int[10_001]), "large", log);
        Assert.Equal([LogLevel.Debug, LogLevel.Warning, LogLevel.Debug, LogLevel.Warning], log.Entries.Select(e => e.Level));
    }

    [Fact]
    public async Task A_failing_query_is_logged_and_rethrown()
    {
        var log = new Recorder();
        var error = new InvalidOperationException("down");
        var thrown = await Assert.ThrowsAsync<InvalidOperationException>(
            () => QueryableExtensions.ExecuteWithLoggingAsync<int>(() => throw error, "broken", log));
        // The same exception instance is rethrown, not wrapped, and a single Error entry carries
        // it.
        Assert.Same(error, thrown);
        Assert.Equal((LogLevel.Error, error), Assert.Single(log.Entries));
    }
}
