// Stand-in for OElite.Restme.MongoDb (OElite's packages are not served): IMongoQuery over MongoDB.Driver.
using System.Linq.Expressions;
using MongoDB.Bson;
using MongoDB.Driver;
using OElite.Data.Entities;

namespace OElite.Restme.MongoDb;

public class MongoQuery<T>(IMongoCollection<T> collection) : IMongoQuery<T> where T : class
{
    private FilterDefinition<T> _filter = Builders<T>.Filter.Empty;
    private SortDefinition<T>? _sort;
    private int? _skip;
    private int? _limit;
    private bool _expectTotalCount;

    public IMongoQuery<T> Where(Expression<Func<T, bool>> predicate) => Where(Builders<T>.Filter.Where(predicate));

    public IMongoQuery<T> Where(FilterDefinition<T> filter) => With(q => q._filter &= filter);

    public IMongoQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> key)
        => With(q => q._sort = Builders<T>.Sort.Descending(new ExpressionFieldDefinition<T>(key)));

    public IMongoQuery<T> OrderBy(Func<IQueryable<T>, IOrderedQueryable<T>> order) => With(q =>
    {
        var keys = new List<SortDefinition<T>>();
        for (var call = order(Enumerable.Empty<T>().AsQueryable()).Expression as MethodCallExpression; call != null;
             call = call.Arguments[0] as MethodCallExpression)
        {
            var key = new ExpressionFieldDefinition<T>((LambdaExpression)((UnaryExpression)call.Arguments[1]).Operand);
            keys.Insert(0, call.Method.Name.EndsWith("Descending") ? Builders<T>.Sort.Descending(key) : Builders<T>.Sort.Ascending(key));
        }
        q._sort = Builders<T>.Sort.Combine(keys);
    });

    public IMongoQuery<T> Skip(int count) => With(q => q._skip = count);

    public IMongoQuery<T> Take(int count) => With(q => q._limit = count);

    public IMongoQuery<T> Limit(int count) => Take(count);

    public IMongoQuery<T> SetQueryOptions(EntityQuery query, string defaultSortField) => With(q =>
    {
        var field = string.IsNullOrEmpty(query.SortBy) ? defaultSortField : query.SortBy;
        q._sort = string.Equals(query.SortDirection, "asc", StringComparison.OrdinalIgnoreCase)
            ? Builders<T>.Sort.Ascending(field)
            : Builders<T>.Sort.Descending(field);
        if (query.PageSize > 0)
        {
            q._skip = query.Skip;
            q._limit = query.Take;
        }
        q._expectTotalCount = query.ExpectTotalCount;
    });

    public Task<long> CountAsync() => collection.CountDocumentsAsync(_filter);

    public async Task<T?> FetchAsync() => await Find().Limit(1).FirstOrDefaultAsync();

    public Task<T?> FirstOrDefaultAsync() => FetchAsync();

    public Task<TCollection> FetchAsync<TCollection>() where TCollection : EntityCollection<T>, new()
        => FetchAsync<T, TCollection>();

    public async Task<TCollection> FetchAsync<TItem, TCollection>(bool fetchTotalCount = false)
        where TItem : T where TCollection : EntityCollection<TItem>, new()
    {
        var result = new TCollection();
        result.AddRange((await Find().ToListAsync()).Cast<TItem>());
        if (fetchTotalCount)
            result.TotalRecordsCount = (int)await CountAsync();
        return result;
    }

    public Task<TCollection> ToOEliteCollectionAsync<TCollection>() where TCollection : EntityCollection<T>, new()
        => FetchAsync<T, TCollection>(_expectTotalCount);

    public Task<ReplaceOneResult> ReplaceAsync(T entity, bool upsert = true)
        => collection.ReplaceOneAsync(Builders<T>.Filter.Eq("_id", entity.ToBsonDocument()["_id"]), entity,
            new ReplaceOptions { IsUpsert = upsert });

    public Task<UpdateResult> UpdateAsync(Func<MongoUpdate<T>, MongoUpdate<T>> update)
        => collection.UpdateManyAsync(_filter, update(new MongoUpdate<T>()).Definition);

    public Task<DeleteResult> DeleteAsync() => collection.DeleteManyAsync(_filter);

    public Task<DeleteResult> DeleteAsync(string id)
        => collection.DeleteOneAsync(Builders<T>.Filter.Eq("_id", ObjectId.Parse(id)));

    public MongoDelete<T> Delete() => new(this);

    public Task<DeleteResult> DeleteManyAsync(FilterDefinition<T> filter) => collection.DeleteManyAsync(filter);

    public async Task<T?> FindOneAndDeleteAsync(FilterDefinition<T> filter)
        => await collection.FindOneAndDeleteAsync(filter);

    private IFindFluent<T, T> Find() => collection.Find(_filter).Sort(_sort).Skip(_skip).Limit(_limit);

    private MongoQuery<T> With(Action<MongoQuery<T>> change)
    {
        var copy = (MongoQuery<T>)MemberwiseClone();
        change(copy);
        return copy;
    }
}

/// <summary>The update of the documents a query matches, one field at a time, each set or incremented in place.</summary>
public class MongoUpdate<T>
{
    private readonly List<UpdateDefinition<T>> _sets = [];

    public UpdateDefinition<T> Definition => Builders<T>.Update.Combine(_sets);

    public MongoUpdate<T> Set<TField>(Expression<Func<T, TField>> field, TField value)
    {
        _sets.Add(Builders<T>.Update.Set(field, value));
        return this;
    }

    public MongoUpdate<T> Inc<TField>(Expression<Func<T, TField>> field, TField amount)
    {
        _sets.Add(Builders<T>.Update.Inc(field, amount));
        return this;
    }
}

/// <summary>A delete of every document a query matches, run by ExecuteAsync.</summary>
public class MongoDelete<T>(IMongoQuery<T> query) where T : class
{
    public Task<DeleteResult> ExecuteAsync() => query.DeleteAsync();
}
