/*
 * Keeps per-query timing and result-count statistics in memory, plus a bounded queue of recent
 * slow executions. LogQuery is the only write path: it folds each call into a
 * QueryPerformanceStats entry keyed by query name, and for runs over 100 ms it also enqueues a
 * SlowQueryRecord and logs a warning. Readers get the live stats object, a shallow copy of the
 * dictionary, or a filtered and sorted top list of slow records. Reset empties both stores, and
 * all state is shared across threads through concurrent collections and a per-entry lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Dravonix.Data.Monitoring
{
    /// <summary>
    /// Concrete implementation of IQueryPerformanceLogger
    /// </summary>
    public class QueryPerformanceLogger : IQueryPerformanceLogger
    {
        private readonly ILogger<QueryPerformanceLogger> _logger;
        private readonly ConcurrentDictionary<string, QueryPerformanceStats> _stats;
        private readonly ConcurrentQueue<SlowQueryRecord> _slowQueries;
        /// <summary>
        /// Upper bound on the length of _slowQueries, enforced by trimming after each enqueue in
        /// LogQuery.
        /// </summary>
        private readonly int _maxSlowQueriesTracked = 1000;

        public QueryPerformanceLogger(ILogger<QueryPerformanceLogger> logger)
        {
            _logger = logger;
            _stats = new ConcurrentDictionary<string, QueryPerformanceStats>();
            _slowQueries = new ConcurrentQueue<SlowQueryRecord>();
        }

        public void LogQuery(string queryName, long elapsedMs, int resultCount)
        {
            // Update statistics
            _stats.AddOrUpdate(queryName, 
                _ => new QueryPerformanceStats
                {
                    QueryName = queryName,
                    TotalExecutions = 1,
                    TotalElapsedMs = elapsedMs,
                    MinElapsedMs = elapsedMs,
                    MaxElapsedMs = elapsedMs,
                    TotalResultCount = resultCount,
                    FirstExecutedUtc = DateTime.UtcNow,
                    LastExecutedUtc = DateTime.UtcNow
                },
                (_, existing) =>
                {
                    // The update delegate changes the shared instance in place instead of
                    // returning a new one, so concurrent callers logging the same name could run
                    // it at the same time; the lock serializes the field updates on that entry.
                    lock (existing)
                    {
                        existing.TotalExecutions++;
                        existing.TotalElapsedMs += elapsedMs;
                        // Keeps the smallest elapsed time seen, e.g. an existing minimum of 40 and
                        // elapsedMs of 25 leaves 25.
                        existing.MinElapsedMs = Math.Min(existing.MinElapsedMs, elapsedMs);
                        existing.MaxElapsedMs = Math.Max(existing.MaxElapsedMs, elapsedMs);
                        existing.TotalResultCount += resultCount;
                        existing.LastExecutedUtc = DateTime.UtcNow;
                    }
                    return existing;
                });

            // Track slow queries
            if (elapsedMs > 100)
            {
                // Only runs strictly over 100 ms get here; a run of exactly 100 ms updates the
                // stats but is never recorded as slow.
                var slowRecord = new SlowQueryRecord
                {
                    QueryName = queryName,
                    ElapsedMs = elapsedMs,
                    ResultCount = resultCount,
                    ExecutedUtc = DateTime.UtcNow
                };

                _slowQueries.Enqueue(slowRecord);

                // Keep only recent slow queries
                while (_slowQueries.Count > _maxSlowQueriesTracked)
                {
                    // Dequeues from the front, so the oldest slow records are dropped first once
                    // the count passes the cap.
                    _slowQueries.TryDequeue(out _);
                }

                _logger.LogWarning(
                    "Slow query detected: {QueryName} took {ElapsedMs}ms and returned {Count} results",
                    queryName, elapsedMs, resultCount);
            }
        }

        public QueryPerformanceStats? GetQueryStats(string queryName)
        {
            // Returns the same instance LogQuery keeps changing, not a snapshot; returns null for
            // a name never logged or after Reset.
            return _stats.TryGetValue(queryName, out var stats) ? stats : null;
        }

        public Dictionary<string, QueryPerformanceStats> GetAllStats()
        {
            // The new dictionary holds its own key/value pairs, but its values still reference the
            // live stats objects.
            return new Dictionary<string, QueryPerformanceStats>(_stats);
        }

        public List<SlowQueryRecord> GetSlowQueries(int thresholdMs = 100, int topN = 20)
        {
            // Filters only what was recorded, so thresholds at or below 100 cannot bring back
            // faster runs; e.g. records of 150, 300 and 120 ms with thresholdMs 130 and topN 1
            // return only the 300 ms record.
            return _slowQueries
                .Where(q => q.ElapsedMs >= thresholdMs)
                .OrderByDescending(q => q.ElapsedMs)
                .Take(topN)
                .ToList();
        }

        public void Reset()
        {
            _stats.Clear();
            while (_slowQueries.TryDequeue(out _)) { }
            _logger.LogInformation("Query performance statistics reset");
        }
    }

    /// <summary>
    /// Performance statistics for a query
    /// </summary>
    public class QueryPerformanceStats
    {
        public string QueryName { get; set; } = string.Empty;
        public long TotalExecutions { get; set; }
        public long TotalElapsedMs { get; set; }
        /// <summary>
        /// Starting at long.MaxValue lets the first Math.Min take the real elapsed time.
        /// </summary>
        public long MinElapsedMs { get; set; } = long.MaxValue;
        public long MaxElapsedMs { get; set; }
        /// <summary>
        /// Yields 0 when there are no executions instead of dividing by zero; e.g. 3 runs totalling
        /// 250 ms average to about 83.33.
        /// </summary>
        public double AverageElapsedMs => TotalExecutions > 0 ? (double)TotalElapsedMs / TotalExecutions : 0;
        public long TotalResultCount { get; set; }
        public double AverageResultCount => TotalExecutions > 0 ? (double)TotalResultCount / TotalExecutions : 0;
        public DateTime FirstExecutedUtc { get; set; } = DateTime.UtcNow;
        public DateTime LastExecutedUtc { get; set; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Record of a slow query for monitoring
    /// </summary>
    public class SlowQueryRecord
    {
        public string QueryName { get; set; } = string.Empty;
        public long ElapsedMs { get; set; }
        public int ResultCount { get; set; }
        public DateTime ExecutedUtc { get; set; } = DateTime.UtcNow;
    }
}
