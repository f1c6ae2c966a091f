namespace Dravonix.Common.Infrastructure;

/// <summary>
/// Settings of the Dravonix data layer
/// </summary>
public class DravonixAppConfig
{
    public string MongoConnectionString { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
}
