// Stand-in for OElite.Restme.MongoDb (OElite's packages are not served): a filtered, sorted, paged query
// over one MongoDB collection. Every call returns a new query; the work is MongoDB.Driver's.
using System.Linq.Expressions;
using MongoDB.Driver;
using OElite.Data.Entities;

namespace OElite.Restme.MongoDb;

public interface IMongoQuery<T> where T : class
{
    IMongoQuery<T> Where(Expression<Func<T, bool>> predicate);
    IMongoQuery<T> Where(FilterDefinition<T> filter);
    IMongoQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> key);
    /// <summary>Sorts as <paramref name="order"/> orders a queryable: its OrderBy/ThenBy keys, in place of any sort before.</summary>
    IMongoQuery<T> OrderBy(Func<IQueryable<T>, IOrderedQueryable<T>> order);
    IMongoQuery<T> Skip(int count);
    IMongoQuery<T> Take(int count);
    IMongoQuery<T> Limit(int count);
    /// <summary>Page and sort from the query; sorts by <paramref name="defaultSortField"/> when it names none.</summary>
    IMongoQuery<T> SetQueryOptions(EntityQuery query, string defaultSortField);

    /// <summary>Count of all matches, whatever the page.</summary>
    Task<long> CountAsync();
    /// <summary>First match in sort order, or null.</summary>
    Task<T?> FetchAsync();
    Task<T?> FirstOrDefaultAsync();
    Task<TCollection> FetchAsync<TCollection>() where TCollection : EntityCollection<T>, new();
    /// <summary>The page of matches; <paramref name="fetchTotalCount"/> also fills TotalRecordsCount.</summary>
    Task<TCollection> FetchAsync<TItem, TCollection>(bool fetchTotalCount = false)
        where TItem : T where TCollection : EntityCollection<TItem>, new();
    /// <summary>The page of matches, with the total when SetQueryOptions was given ExpectTotalCount.</summary>
    Task<TCollection> ToOEliteCollectionAsync<TCollection>() where TCollection : EntityCollection<T>, new();

    Task<ReplaceOneResult> ReplaceAsync(T entity, bool upsert = true);
    Task<UpdateResult> UpdateAsync(Func<MongoUpdate<T>, MongoUpdate<T>> update);
    /// <summary>Deletes every match.</summary>
    Task<DeleteResult> DeleteAsync();
    Task<DeleteResult> DeleteAsync(string id);
    MongoDelete<T> Delete();
    Task<DeleteResult> DeleteManyAsync(FilterDefinition<T> filter);
    Task<T?> FindOneAndDeleteAsync(FilterDefinition<T> filter);
}
