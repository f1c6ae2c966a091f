namespace Dravonix.Data.Monitoring;

/// <summary>
/// Interface for logging query performance metrics.
/// </summary>
public interface IQueryPerformanceLogger
{
	/// <summary>
	/// Logs query execution metrics.
	/// </summary>
	/// <param name="queryName">Name of the query.</param>
	/// <param name="elapsedMs">Elapsed time in milliseconds.</param>
	/// <param name="resultCount">Number of results returned.</param>
	void LogQuery(string queryName, long elapsedMs, int resultCount);

	/// <summary>
	/// Gets performance statistics for a specific query.
	/// </summary>
	/// <param name="queryName">Name of the query.</param>
	/// <returns>Performance statistics.</returns>
	QueryPerformanceStats GetQueryStats(string queryName);

	/// <summary>
	/// Gets all collected performance statistics.
	/// </summary>
	/// <returns>Dictionary of query names to performance statistics.</returns>
	Dictionary<string, QueryPerformanceStats> GetAllStats();

	/// <summary>
	/// Gets slow queries (above threshold).
	/// </summary>
	/// <param name="thresholdMs">Query time threshold in milliseconds.</param>
	/// <param name="topN">Number of top slow queries to return.</param>
	/// <returns>List of slow query records.</returns>
	List<SlowQueryRecord> GetSlowQueries(int thresholdMs = 100, int topN = 20);

	/// <summary>
	/// Resets all performance statistics.
	/// </summary>
	void Reset();
}
