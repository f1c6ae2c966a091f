using OElite;

namespace Dravonix.Common.Interfaces;

/// <summary>
/// The tenant a call acts for, handed in by the caller
/// </summary>
public interface ITenantContext
{
    DbObjectId? CurrentTenantId { get; }
}
