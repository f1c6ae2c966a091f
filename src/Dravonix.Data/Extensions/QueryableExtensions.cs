/*
 * Times an awaited query delegate and logs how long it took, and separately estimates a result
 * list's memory footprint and logs it. ExecuteWithLoggingAsync logs at warning level when the
 * elapsed time is above the threshold and at debug level otherwise; on failure it logs an error
 * and rethrows. ValidateResultSetSize multiplies the item count by a fixed per-entity byte
 * estimate and compares that to a limit. Both methods only log and never change the result they
 * are given.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using Dravonix.Data.Configuration;

namespace Dravonix.Data.Extensions;

/// <summary>
/// Query helper extensions for safe and performant queries
/// </summary>
public static class QueryableExtensions
{
    /// <summary>
    /// Executes a query with performance logging
    /// </summary>
    public static async Task<T> ExecuteWithLoggingAsync<T>(
        Func<Task<T>> queryExecution,
        string queryName,
        ILogger logger,
        int slowQueryThresholdMs = 100)
    {
        // The stopwatch starts before the delegate is invoked, so the timing covers the whole
        // awaited query.
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        
        try
        {
            var result = await queryExecution();
            stopwatch.Stop();
            
            // The comparison is strict, so with the default of 100 a 100 ms query logs at debug
            // level and a 101 ms query logs a warning.
            if (stopwatch.ElapsedMilliseconds > slowQueryThresholdMs)
            {
                logger.LogWarning(
                    "Slow query detected: {QueryName} took {ElapsedMs}ms",
                    queryName, stopwatch.ElapsedMilliseconds);
            }
            else
            {
                logger.LogDebug(
                    "Query executed: {QueryName} took {ElapsedMs}ms",
                    queryName, stopwatch.ElapsedMilliseconds);
            }
            
            return result;
        }
        catch (Exception ex)
        {
            // The stopwatch is also stopped here, so the error log reports the time until the
            // exception was thrown.
            stopwatch.Stop();
            logger.LogError(ex,
                "Query failed: {QueryName} after {ElapsedMs}ms",
                queryName, stopwatch.ElapsedMilliseconds);
            // A bare rethrow keeps the original stack trace, so callers still see the query's own
            // exception.
            throw;
        }
    }
    
    /// <summary>
    /// Validates that a query result set doesn't exceed safe memory limits
    /// </summary>
    public static void ValidateResultSetSize<T>(
        List<T> results,
        string queryName,
        ILogger logger)
    {
        // Rough estimate: 5KB per object
        var estimatedMemory = results.Count * MemoryLimits.EstimatedBytesPerEntity;
        // Dividing by a double avoids integer truncation, so an estimate of 1,500,000 bytes is
        // logged as 1.50 MB.
        var estimatedMb = estimatedMemory / 1_000_000.0;
        
        if (estimatedMemory > MemoryLimits.MaxResultSetSizeBytes) // 50MB
        {
            logger.LogWarning(
                "Large result set: {QueryName} returned {Count} items (~{SizeMB:F2}MB)",
                queryName, results.Count, estimatedMb);
        }
        else
        {
            logger.LogDebug(
                "Result set size: {QueryName} returned {Count} items (~{SizeMB:F2}MB)",
                queryName, results.Count, estimatedMb);
        }
    }
}
