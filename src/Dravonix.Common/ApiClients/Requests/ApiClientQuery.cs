/*
 * Turns an API client search into a MongoDB filter. ToMongoOdataFilter starts from the empty
 * filter, which matches every document, and ANDs in one clause for each criterion that is set, so
 * a query with nothing set matches all clients.
 */
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Driver;
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.ApiClients.Requests;

public class ApiClientQuery : EntityQuery
{
    public string? ClientId { get; set; }
    public string? OwnerTenantId { get; set; }
    public string? OwnerApplicationId { get; set; }
    public string? Namespace { get; set; }
    public bool? IsActive { get; set; }
    public string? Scope { get; set; }
    /// <summary>Matched, ignoring case, within the client's id or name</summary>
    public string? SearchTerm { get; set; }
    public DateTime? CreatedAfterUtc { get; set; }
    public DateTime? CreatedBeforeUtc { get; set; }

    /// <summary>
    /// The filter of every criterion that is set
    /// </summary>
    public FilterDefinition<DravonixApiClient> ToMongoOdataFilter()
    {
        var builder = Builders<DravonixApiClient>.Filter;
        var filter = builder.Empty;
        if (!string.IsNullOrEmpty(ClientId))
            filter &= builder.Eq(c => c.ClientId, ClientId);
        if (!string.IsNullOrEmpty(OwnerTenantId))
            filter &= builder.Eq(c => c.OwnerTenantId, DbObjectId.Parse(OwnerTenantId));
        if (!string.IsNullOrEmpty(OwnerApplicationId))
            filter &= builder.Eq(c => c.OwnerApplicationId, DbObjectId.Parse(OwnerApplicationId));
        if (!string.IsNullOrEmpty(Namespace))
            filter &= builder.Eq(c => c.Namespace, Namespace);
        if (IsActive.HasValue)
            filter &= builder.Eq(c => c.IsActive, IsActive.Value);
        if (!string.IsNullOrEmpty(Scope))
            filter &= builder.AnyEq(c => c.Scopes, Scope);
        if (!string.IsNullOrEmpty(SearchTerm))
        {
            // Regex.Escape makes the term match literally, so "a.b" matches only "a.b" and not
            // "axb", and the "i" option ignores case.
            var pattern = new BsonRegularExpression(Regex.Escape(SearchTerm), "i");
            // The compound assignment ANDs the whole OR as one clause, so a match in either the
            // client id or the name is enough.
            filter &= builder.Regex(c => c.ClientId, pattern) | builder.Regex(c => c.Name, pattern);
        }
        if (CreatedAfterUtc.HasValue)
            filter &= builder.Gte(c => c.CreatedOnUtc, CreatedAfterUtc.Value);
        if (CreatedBeforeUtc.HasValue)
            filter &= builder.Lte(c => c.CreatedOnUtc, CreatedBeforeUtc.Value);
        return filter;
    }
}
