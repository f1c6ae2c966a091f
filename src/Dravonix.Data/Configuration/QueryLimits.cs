/*
 * Holds row-count limits for queries as const ints. AbsoluteMaxLimit, at 100,000, is the largest
 * and is twice AdminQueryLimit.
 */
namespace Dravonix.Data.Configuration;

public static class QueryLimits {
 
    public const int DefaultMaxResults = 10000; 
    public const int DefaultSearchLimit = 1000; 
    public const int DefaultCollectionLimit = 5000; 
    public const int AdminQueryLimit = 50000; 
 
    public const int AbsoluteMaxLimit = 100000;
}
