using OElite;

namespace Dravonix.Common.Interfaces;

/// <summary>
/// The application and namespace a call acts for, handed in by the caller
/// </summary>
public interface IApplicationContext
{
    DbObjectId? CurrentApplicationId { get; }
    string? CurrentNamespace { get; }
}
