/*
 * Stores and reads process records through DbCentre.Processes, covering single-record lookups,
 * inserts, replacements, deletes, counts and paged listings. The paged reads scope results to the
 * caller's tenant and throw InvalidOperationException when no tenant is set. GetByStatusAsync and
 * GetRunningProcessesAsync only build a ProcessQuery and pass it to QueryProcessesAsync, which
 * chains the filters, counts the matches and fetches one page, newest first. Each paged result
 * reports the full match count in TotalRecordsCount, not just the size of the page.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Microsoft.Extensions.Logging;
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Data.Interfaces;
using Dravonix.Common.Processes;
using Dravonix.Common.Processes.Enums;
using OElite.Restme.Utils;
using Dravonix.Common.Interfaces;


namespace Dravonix.Data.Processes;

/// <summary>
/// Repository for DravonixProcess CRUD operations.
/// </summary>
public class ProcessRepository : DravonixDbRepository, IProcessRepository
{
    public ProcessRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig)
    {
        
    }

    #region Basic CRUD Operations

    public async Task<DravonixProcess?> GetByIdAsync(DbObjectId id)
    {
        return await DbCentre.Processes.Where(p => p.Id == id).FetchAsync();
    }

    public async Task<DravonixProcess> AddAsync(DravonixProcess entity)
    {
        // An entity without an id gets a fresh one before the write, so the returned entity
        // carries the same id that was stored.
        if (entity.Id.IsNullOrEmpty())
        {
            entity.Id = DbObjectId.NewId();
        }

        // AddAsync passes true here, while UpdateAsync passes false to the same call, and no
        // timestamps are set on this path.
        await DbCentre.Processes.ReplaceAsync(entity, true);
        return entity;
    }

    public async Task<DravonixProcess> UpdateAsync(DravonixProcess entity)
    {
        // The stamp is set before the write, so the stored record and the returned entity agree.
        entity.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.Processes.ReplaceAsync(entity, false);
        return entity;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
    {
        var result = await DbCentre.Processes.Where(p => p.Id == id).DeleteAsync();
        // A missing or already deleted id yields false rather than an exception.
        return result.DeletedCount > 0;
    }

    public async Task<bool> ExistsAsync(DbObjectId id)
    {
        // Counting the matches answers the question without loading the document.
        var count = await DbCentre.Processes.Where(p => p.Id == id).CountAsync();
        return count > 0;
    }

    public async Task<long> CountAsync()
    {
        // No tenant filter is applied, so this counts processes across all tenants.
        return await DbCentre.Processes.CountAsync();
    }

    public async Task<DravonixProcessCollection> GetPagedAsync(ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        // The check comes first because reading CurrentTenantId.Value below would otherwise throw.
        if (!tenantContext.CurrentTenantId.HasValue)
        {
            throw new InvalidOperationException("Tenant context not set");
        }

        var query = DbCentre.Processes.Where(p => p.OwnerTenantId == tenantContext.CurrentTenantId.Value);
        // The count runs on the filtered query before Skip and Take, so it covers every record of
        // the tenant.
        var totalCount = await query.CountAsync();

        // pageNumber starts at 1, so page 3 with a pageSize of 50 skips 100 records and takes 50.
        var items = await query
            .OrderByDescending(p => p.CreatedOnUtc)
            .Skip((pageNumber - 1) * pageSize)
            .Take(pageSize)
            .FetchAsync<DravonixProcess, DravonixProcessCollection>(false);

        items.TotalRecordsCount = (int)totalCount;
        return items;
    }

    #endregion

    #region Additional Methods

    /// <summary>
    /// Gets a process by its string ProcessId.
    /// </summary>
    public async Task<DravonixProcess?> GetByProcessIdAsync(string processId)
    {
        // Unlike the paged reads, this lookup applies no tenant filter.
        return await DbCentre.Processes
            .Where(p => p.ProcessId == processId)
            .FetchAsync();
    }

    /// <summary>
    /// Gets processes by status with pagination.
    /// </summary>
    public async Task<DravonixProcessCollection> GetByStatusAsync(
        ProcessStatus status,
        ITenantContext tenantContext,
        int pageNumber = 1,
        int pageSize = 50)
    {
        // PageIndex starts at 0, so pageNumber 1 becomes 0. The tenant id is turned into a string
        // here and parsed back in QueryProcessesAsync.
        var query = new ProcessQuery
        {
            Status = status,
            OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
            PageIndex = pageNumber - 1,
            PageSize = pageSize,
            ExpectTotalCount = true
        };
        return await QueryProcessesAsync(query);
    }

    /// <summary>
    /// Gets all running processes with pagination.
    /// </summary>
    public async Task<DravonixProcessCollection> GetRunningProcessesAsync(
        ITenantContext tenantContext, 
        int pageNumber = 1, int pageSize = 50)
    {
        // This is the same query as GetByStatusAsync, with Status fixed to Running.
        var query = new ProcessQuery{
           Status = ProcessStatus.Running,
           OwnerTenantId = (tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set")).ToString(),
           PageIndex = pageNumber - 1,
           PageSize = pageSize,
           ExpectTotalCount = true
        };
        
        return await QueryProcessesAsync(query);
    }
    
    /// <summary>
    /// Queries processes with filtering and pagination.
    /// </summary>
    public async Task<DravonixProcessCollection> QueryProcessesAsync(ProcessQuery query)
    {
        // Each Where narrows the query further, so the filters combine as AND. Null or empty
        // criteria are skipped, and an empty ProcessQuery pages over all processes.
        var collection = DbCentre.Processes;

        if (!string.IsNullOrEmpty(query.ProcessId))
        {
            collection = collection.Where(p => p.ProcessId == query.ProcessId);
        }

        if (query.Status.HasValue)
        {
            collection = collection.Where(p => p.Status == query.Status.Value);
        }

        if (!string.IsNullOrEmpty(query.OwnerTenantId))
        {
            collection = collection.Where(p => p.OwnerTenantId == DbObjectId.Parse(query.OwnerTenantId));
        }

        if (query.CreatedFrom.HasValue)
        {
            collection = collection.Where(p => p.CreatedOnUtc >= query.CreatedFrom.Value);
        }

        // Both date bounds are inclusive.
        if (query.CreatedTo.HasValue)
        {
            collection = collection.Where(p => p.CreatedOnUtc <= query.CreatedTo.Value);
        }

        var totalCount = await collection.CountAsync();

        // query.Skip and query.Take are used as given, and the ordering is the same as in
        // GetPagedAsync.
        var items = await collection
            .OrderByDescending(p => p.CreatedOnUtc)
            .Skip(query.Skip)
            .Take(query.Take)
            .FetchAsync<DravonixProcess, DravonixProcessCollection>(false);

        items.TotalRecordsCount = (int)totalCount;
        return items;
    }

    #endregion
}
