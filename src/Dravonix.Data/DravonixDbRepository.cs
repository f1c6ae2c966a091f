using Dravonix.Common.Infrastructure;

namespace Dravonix.Data;

/// <summary>
/// Base of the Dravonix repositories
/// </summary>
public abstract class DravonixDbRepository
{
    protected DravonixDbRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
    {
        DbCentre = dbCentre;
    }

    protected DravonixDbCentre DbCentre { get; }
}
