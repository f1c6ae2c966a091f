using System.Diagnostics;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Interfaces;
using OElite;

namespace Dravonix.Data.Tests;

/// <summary>
/// The database of the tests: DRAVONIX_MONGO_CONNECTION when set, else the stand-in server
/// (stubs/mongod) started once for the run on a free loopback port. Each call gets a database of its own.
/// </summary>
public static class TestDb
{
    /// <summary>
    /// Lazy makes the environment read and the server start happen at most once per run, however
    /// many test classes ask for a connection.
    /// </summary>
    private static readonly Lazy<string> ConnectionString = new(() =>
        Environment.GetEnvironmentVariable("DRAVONIX_MONGO_CONNECTION") is { Length: > 0 } given ? given : StartStandIn());

    /// <summary>
    /// A new GUID-named database on every call keeps tests apart, so the unscoped counts and
    /// cleanups asserted below see only their own records.
    /// </summary>
    public static DravonixAppConfig NewConfig() => new()
    {
        MongoConnectionString = ConnectionString.Value,
        DatabaseName = "dravonix_test_" + Guid.NewGuid().ToString("N")
    };

    public static DravonixDbCentre NewCentre(out DravonixAppConfig config)
    {
        config = NewConfig();
        return new DravonixDbCentre(config);
    }

    private static string StartStandIn()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the output folder until the solution file is found, and throws once the
        // filesystem root is passed.
        while (!File.Exists(Path.Combine(root, "Dravonix.Data.sln")))
            root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("Repository root not found");

        var server = Process.Start(new ProcessStartInfo("node", [Path.Combine(root, "stubs", "mongod", "server.js"), "0"])
        {
            RedirectStandardOutput = true
        })!;
        // Kills the node process when the test host exits so it does not outlive the run.
        AppDomain.CurrentDomain.ProcessExit += (_, _) => server.Kill();
        var line = server.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The stand-in server did not start");
        return "mongodb://127.0.0.1:" + line.Split(' ')[^1];
    }
}

/// <summary>
/// The tenant and application a test acts for
/// </summary>
public sealed record TestContext(DbObjectId? CurrentTenantId, DbObjectId? CurrentApplicationId = null,
                                 string? CurrentNamespace = null) : ITenantContext, IApplicationContext
{
    public static TestContext NewTenant() => new(DbObjectId.NewId());
}
