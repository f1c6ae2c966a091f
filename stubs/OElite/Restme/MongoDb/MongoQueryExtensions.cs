// Stand-in for OElite.Restme.MongoDb (OElite's packages are not served).
namespace OElite.Restme.MongoDb;

public static class MongoQueryExtensions
{
}
