/*
 * Declares process storage: typed CRUD by DbObjectId, a count, and lookup by string process id. It
 * also declares tenant-scoped paged listings by status or running state, and reads driven by a
 * ProcessQuery.
 */
using OElite;
using OElite.Data;
using OElite.Data.Entities;
using Dravonix.Common.Processes;
using Dravonix.Common.Processes.Enums;
using Dravonix.Common.Interfaces;

namespace Dravonix.Data.Interfaces;

public interface IProcessRepository : IDataRepository<DravonixDbCentre>
{
    // Basic CRUD operations
    Task<DravonixProcess?> GetByIdAsync(DbObjectId id);
    new Task<DravonixProcess> AddAsync(DravonixProcess entity);
    new Task<DravonixProcess> UpdateAsync(DravonixProcess entity);
    Task<bool> DeleteAsync(DbObjectId id);
    Task<bool> ExistsAsync(DbObjectId id);
    Task<long> CountAsync();
    /// <summary>
    /// Returns only the collection for the page, with no total count. For calls through this
    /// interface, pageNumber defaults to 1 and pageSize to 50.
    /// </summary>
    Task<DravonixProcessCollection> GetPagedAsync(ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50);

    // Process-specific operations
    Task<DravonixProcess?> GetByProcessIdAsync(string processId);
    Task<DravonixProcessCollection> GetByStatusAsync(ProcessStatus status, ITenantContext tenantContext,
        int pageNumber = 1, int pageSize = 50);
    Task<DravonixProcessCollection> GetRunningProcessesAsync(ITenantContext tenantContext,
        int pageNumber = 1, int pageSize = 50);

    // Query-based methods
    Task<DravonixProcessCollection> QueryProcessesAsync(ProcessQuery query);
}
