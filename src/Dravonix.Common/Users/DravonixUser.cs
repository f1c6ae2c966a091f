/*
 * Holds user records, a collection type that also carries a total count, and a standalone user
 * query with its own paging fields.
 */
using OElite;
using OElite.Data.Entities;

namespace Dravonix.Common.Users;

public class DravonixUser
{
    public DbObjectId Id { get; set; }
    public string? UserId { get; set; }
    private string? _email;
    /// <summary>Stored lower-cased</summary>
    public string? Email { get => _email; set => _email = value?.ToLowerInvariant(); }
    public string? Username { get; set; }
    public bool IsActive { get; set; }
    public bool IsVerified { get; set; }
    public DbObjectId OwnerTenantId { get; set; }
    public DateTime UpdatedOnUtc { get; set; } = DateTime.UtcNow;
}

public class DravonixUserCollection : EntityCollection<DravonixUser>
{
    /// <summary>
    /// Items returns this collection itself, since EntityCollection is a List here, so any change
    /// made through Items changes the collection.
    /// </summary>
    public List<DravonixUser> Items => this;
    /// <summary>
    /// TotalCount is set separately and is not computed from the items, so it can differ from
    /// Items.Count.
    /// </summary>
    public int TotalCount { get; set; }
}

public class UserQuery
{
    public string? UserId { get; set; }
    public string? Email { get; set; }
    public string? Username { get; set; }
    public bool? IsActive { get; set; }
    public bool? IsVerified { get; set; }
    public int? Limit { get; set; }
    public int? Skip { get; set; }
}
