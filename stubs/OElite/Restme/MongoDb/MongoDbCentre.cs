// Stand-in for OElite.Restme.MongoDb (OElite's packages are not served): opens MongoDB.Driver's client
// from a connection string and database name, and hands out one query per collection.
using MongoDB.Driver;

namespace OElite.Restme.MongoDb;

public abstract class MongoDbCentre(string connectionString, string databaseName)
{
    protected IMongoDatabase Database { get; } = new MongoClient(connectionString).GetDatabase(databaseName);

    protected IMongoQuery<T> Query<T>(string collectionName) where T : class
        => new MongoQuery<T>(Database.GetCollection<T>(collectionName));
}
