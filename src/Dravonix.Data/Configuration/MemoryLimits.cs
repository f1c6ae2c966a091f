/*
 * Holds fixed byte, count and time ceilings for the data layer as const fields. A const value is
 * copied into each other assembly that reads it, so a change only takes effect there once that
 * assembly is rebuilt.
 */
namespace Dravonix.Data.Configuration;

public static class MemoryLimits {
 
    /// <summary>
    /// This equals MaxCollectionItemCount times EstimatedBytesPerEntity: 10,000 × 5,000 =
    /// 50,000,000.
    /// </summary>
    public const long MaxResultSetSizeBytes = 50_000_000; 
    public const long MaxCachedResultSizeBytes = 20_000_000; 
 
    /// <summary>
    /// The process-wide thresholds rise in order: 500,000,000 for warning, 750,000,000 for the GC
    /// trigger, 1,000,000,000 for critical and 2,000,000,000 for emergency.
    /// </summary>
    public const long WarningThresholdBytes = 500_000_000; 
    public const long CriticalThresholdBytes = 1_000_000_000; 
    public const long EmergencyThresholdBytes = 2_000_000_000; 
 
    public const int MaxCollectionItemCount = 10_000; 
    public const int EstimatedBytesPerEntity = 5_000; 
 
    public const int MaxDenormalizedCollectionSize = 100; 
    public const int MaxDenormalizedFieldDepth = 3; 
    public const int MaxDenormalizedFieldsPerEntity = 20; 
    public const int DenormalizedFieldBatchSize = 100; 
 
    public const int MaxConcurrentQueriesPerTenant = 50; 
    public const int MaxConcurrentQueriesGlobal = 500; 
    public const int QueryTimeoutMilliseconds = 30_000; 
 
    public const long GCTriggerThresholdBytes = 750_000_000; 
    public const int MinGCIntervalSeconds = 60;
}
