// Stand-in for OElite's DbObjectId (OElite's packages are not served): an entity id stored as a BSON ObjectId.
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using OElite.Restme.Utils;

namespace OElite;

[BsonSerializer(typeof(DbObjectIdSerializer))]
public readonly struct DbObjectId : IEquatable<DbObjectId>
{
    public DbObjectId(string value) : this(ObjectId.Parse(value)) { }

    public DbObjectId(ObjectId value) => Value = value;

    public ObjectId Value { get; }

    public static DbObjectId NewId() => new(ObjectId.GenerateNewId());

    public static DbObjectId Parse(string value) => new(value);

    public static bool TryParse(string? value, out DbObjectId id)
    {
        var parsed = ObjectId.TryParse(value, out var objectId);
        id = new DbObjectId(objectId);
        return parsed;
    }

    public bool IsNullOrEmpty() => Value == ObjectId.Empty;

    public static explicit operator DbObjectId(string value) => new(value);

    public static bool operator ==(DbObjectId left, DbObjectId right) => left.Value == right.Value;

    public static bool operator !=(DbObjectId left, DbObjectId right) => left.Value != right.Value;

    public bool Equals(DbObjectId other) => Value == other.Value;

    public override bool Equals(object? obj) => obj is DbObjectId other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString();
}
