using Dravonix.Common.Interfaces;
using Dravonix.Common.Monitoring;
using OElite;
using OElite.Data;

namespace Dravonix.Data.Interfaces;

/// <summary>
/// Repository interface for uptime check result data access operations.
/// </summary>
public interface IUptimeCheckRepository : IDataRepository<DravonixDbCentre>
{
    /// <summary>
    /// Gets recent check results for a specific monitor.
    /// </summary>
    /// <param name="monitorId">The monitor ID.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <param name="maxResults">Maximum number of results to return.</param>
    /// <returns>The collection of recent check results.</returns>
    Task<UptimeCheckResultCollection> GetRecentChecksForMonitorAsync(DbObjectId monitorId, ITenantContext tenantContext, int maxResults = 100);

    /// <summary>
    /// Gets check results for a specific time range.
    /// </summary>
    /// <param name="monitorId">The monitor ID.</param>
    /// <param name="fromDate">Start date for the time range.</param>
    /// <param name="toDate">End date for the time range.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <param name="maxResults">Maximum number of results to return.</param>
    /// <returns>The collection of check results in the time range.</returns>
    Task<UptimeCheckResultCollection> GetCheckResultsAsync(DbObjectId monitorId, DateTime fromDate, DateTime toDate, ITenantContext tenantContext, int maxResults = 1000);

    /// <summary>
    /// Gets the most recent check result for a monitor.
    /// </summary>
    /// <param name="monitorId">The monitor ID.</param>
    /// <param name="tenantContext">The tenant context.</param>
    /// <returns>The latest check result, or null if no results exist.</returns>
    Task<UptimeCheckResult?> GetLatestCheckResultAsync(DbObjectId monitorId, ITenantContext tenantContext);

    /// <summary>
    /// Deletes old check results beyond a certain date (for cleanup/maintenance).
    /// </summary>
    /// <param name="olderThanUtc">Delete results older than this UTC date.</param>
    /// <param name="maxResults">Maximum number of results to delete per tenant.</param>
    /// <returns>The number of documents deleted.</returns>
    Task<long> CleanupOldCheckResultsAsync(DateTime olderThanUtc, int maxResults = 10000);
}
