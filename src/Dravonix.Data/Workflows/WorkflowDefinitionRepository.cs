/*
 * Stores and reads versioned workflow definitions in DbCentre.WorkflowDefinitions, keeping reads
 * and searches to the tenant of the given ITenantContext. Every tenant-scoped read starts from
 * ForTenant, which throws when the context has no tenant and otherwise filters on OwnerTenantId.
 * The lookup, update, delete and usage increment by Id do not pass through it and act across
 * tenants. Lists come back newest first through PageAsync, with their total in TotalRecordsCount.
 * GetVersionsAsync is the exception: it loads a type's versions and orders them by parsed version
 * number in memory.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;
using OElite;
using OElite.Restme.MongoDb;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Workflows;
using Dravonix.Data.Configuration;
using Dravonix.Data.Interfaces;

namespace Dravonix.Data.Workflows;

/// <summary>
/// Repository implementation for versioned workflow definitions, isolated by tenant
/// </summary>
public class WorkflowDefinitionRepository : DravonixDbRepository, IWorkflowDefinitionRepository
{
    public WorkflowDefinitionRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig) : base(dbCentre, appConfig) { }

    /// <summary>
    /// A missing Id is generated. WorkflowDefinitionId defaults to type and version joined by a
    /// colon, so type "invoice" with version "1.2.0" gives "invoice:1.2.0", but only when it is
    /// null, not when it is empty. The replace upserts, so an existing definition with the same Id
    /// is overwritten.
    /// </summary>
    public async Task<WorkflowDefinition> AddAsync(WorkflowDefinition definition)
    {
        if (definition.Id.IsNullOrEmpty())
            definition.Id = DbObjectId.NewId();

        definition.WorkflowDefinitionId ??= $"{definition.WorkflowType}:{definition.Version}";
        await DbCentre.WorkflowDefinitions.ReplaceAsync(definition, true);
        return definition;
    }

    /// <summary>
    /// Matches on Id alone, with no tenant filter.
    /// </summary>
    public async Task<WorkflowDefinition?> GetByIdAsync(DbObjectId id)
        => await DbCentre.WorkflowDefinitions.Where(d => d.Id == id).FetchAsync();

    public async Task<WorkflowDefinition?> GetByWorkflowDefinitionIdAsync(string definitionId, ITenantContext tenantContext)
        => await ForTenant(tenantContext).Where(d => d.WorkflowDefinitionId == definitionId).FetchAsync();

    /// <summary>
    /// Loads all of the type's versions for the tenant and takes the first after the numeric
    /// ordering. Gives null when the tenant has none.
    /// </summary>
    public async Task<WorkflowDefinition?> GetLatestVersionAsync(string workflowType, ITenantContext tenantContext)
        => (await GetVersionsAsync(workflowType, tenantContext)).FirstOrDefault();

    public async Task<WorkflowDefinition?> GetVersionAsync(string workflowType, string version, ITenantContext tenantContext)
        => await ForTenant(tenantContext).Where(d => d.WorkflowType == workflowType && d.Version == version).FetchAsync();

    public async Task<WorkflowDefinitionCollection> GetVersionsAsync(string workflowType, ITenantContext tenantContext)
    {
        // At most QueryLimits.AbsoluteMaxLimit definitions are fetched, with no sort on the
        // server; they are ordered only afterwards.
        var definitions = await ForTenant(tenantContext)
                                .Where(d => d.WorkflowType == workflowType)
                                .Take(QueryLimits.AbsoluteMaxLimit)
                                .FetchAsync<WorkflowDefinition, WorkflowDefinitionCollection>();

        // Versions compare by their numbers ("1.10.0" is newer than "1.9.0"), not as text
        var result = new WorkflowDefinitionCollection();
        // A version that Version.TryParse rejects, such as "beta" or "2" (one part only), ranks as
        // 0.0, below any parsed version above 0.0. Ties keep their fetched order, since
        // OrderByDescending is stable.
        result.AddRange(definitions.OrderByDescending(d => Version.TryParse(d.Version, out var v) ? v : new Version()));
        return result;
    }

    /// <summary>
    /// Delegates to QueryAsync with every filter unset, so it pages through all of the tenant's
    /// definitions.
    /// </summary>
    public async Task<WorkflowDefinitionCollection> GetAllAsync(ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
        => await QueryAsync(null, null, null, null, null, null, tenantContext, pageNumber, pageSize);

    public async Task<WorkflowDefinitionCollection> GetByCategoryAsync(string category, ITenantContext tenantContext,
                                                                       int pageNumber = 1, int pageSize = 50)
        => await QueryAsync(null, category, null, null, null, null, tenantContext, pageNumber, pageSize);

    /// <summary>
    /// Matches Name only, whereas the search term of QueryAsync also matches Description.
    /// </summary>
    public async Task<WorkflowDefinitionCollection> SearchByNameAsync(string searchTerm, ITenantContext tenantContext,
                                                                      int pageNumber = 1, int pageSize = 50)
        => await PageAsync(ForTenant(tenantContext).Where(Builders<WorkflowDefinition>.Filter.Regex(d => d.Name, Contains(searchTerm))),
                           pageNumber, pageSize);

    /// <summary>
    /// Every non-empty argument adds a condition that must also hold, on top of the tenant filter.
    /// Null or empty strings and a null isActive are ignored.
    /// </summary>
    public async Task<WorkflowDefinitionCollection> QueryAsync(string? workflowType, string? category, string? searchTerm,
                                                               string? tag, bool? isActive, string? @namespace,
                                                               ITenantContext tenantContext, int pageNumber = 1, int pageSize = 50)
    {
        var definitions = ForTenant(tenantContext);

        if (!string.IsNullOrEmpty(workflowType))
            definitions = definitions.Where(d => d.WorkflowType == workflowType);

        if (!string.IsNullOrEmpty(category))
            definitions = definitions.Where(d => d.Category == category);

        if (!string.IsNullOrEmpty(searchTerm))
            definitions = definitions.Where(Builders<WorkflowDefinition>.Filter.Regex(d => d.Name, Contains(searchTerm))
                                            | Builders<WorkflowDefinition>.Filter.Regex(d => d.Description, Contains(searchTerm)));

        // Matches definitions whose Tags include this exact value.
        if (!string.IsNullOrEmpty(tag))
            definitions = definitions.Where(d => d.Tags.Contains(tag));

        if (isActive.HasValue)
            definitions = definitions.Where(d => d.IsActive == isActive.Value);

        if (!string.IsNullOrEmpty(@namespace))
            definitions = definitions.Where(d => d.Namespace == @namespace);

        return await PageAsync(definitions, pageNumber, pageSize);
    }

    /// <summary>
    /// Stamps UpdatedOnUtc and replaces by Id without upsert, so an unknown Id stores nothing. The
    /// definition is returned either way.
    /// </summary>
    public async Task<WorkflowDefinition> UpdateAsync(WorkflowDefinition definition)
    {
        definition.UpdatedOnUtc = DateTime.UtcNow;
        await DbCentre.WorkflowDefinitions.ReplaceAsync(definition, false);
        return definition;
    }

    public async Task<bool> DeleteAsync(DbObjectId id)
        => (await DbCentre.WorkflowDefinitions.Where(d => d.Id == id).DeleteAsync()).DeletedCount > 0;

    /// <summary>
    /// The read runs first only to report whether the Id exists. The increment then runs as a
    /// separate update adding 1 to UsageCount, so a definition deleted in between still yields
    /// true. Neither step filters by tenant.
    /// </summary>
    public async Task<bool> IncrementUsageCountAsync(DbObjectId id)
    {
        var definition = await GetByIdAsync(id);
        if (definition == null)
            return false;

        await DbCentre.WorkflowDefinitions.Where(d => d.Id == id)
            .UpdateAsync(u => u.Inc(d => d.UsageCount, 1).Set(d => d.UpdatedOnUtc, DateTime.UtcNow));
        return true;
    }

    /// <summary>
    /// Every tenant-scoped query starts here. A context without a tenant throws
    /// InvalidOperationException rather than reading across tenants.
    /// </summary>
    private IMongoQuery<WorkflowDefinition> ForTenant(ITenantContext tenantContext)
    {
        var tenantId = tenantContext.CurrentTenantId ?? throw new InvalidOperationException("Tenant context not set");
        return DbCentre.WorkflowDefinitions.Where(d => d.OwnerTenantId == tenantId);
    }

    /// <summary>
    /// Escapes the term so it matches literally and adds the case-insensitive option: "v1.0"
    /// matches "V1.0" but not "v100".
    /// </summary>
    private static BsonRegularExpression Contains(string searchTerm) => new(Regex.Escape(searchTerm), "i");

    private static async Task<WorkflowDefinitionCollection> PageAsync(IMongoQuery<WorkflowDefinition> definitions,
                                                                      int pageNumber, int pageSize)
    {
        // Sorts newest first; page 2 of size 50 skips the first 50 matches.
        var result = await definitions.OrderByDescending(d => d.CreatedOnUtc)
                                      .Skip((pageNumber - 1) * pageSize)
                                      .Take(pageSize)
                                      .FetchAsync<WorkflowDefinition, WorkflowDefinitionCollection>();
        // Counts every match of the filter, not just this page, and narrows the result to int.
        result.TotalRecordsCount = (int)await definitions.CountAsync();
        return result;
    }
}
