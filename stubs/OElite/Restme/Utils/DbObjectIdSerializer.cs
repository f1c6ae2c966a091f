// Stand-in for OElite.Restme.Utils (OElite's packages are not served): writes a DbObjectId as a BSON ObjectId.
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;

namespace OElite.Restme.Utils;

public class DbObjectIdSerializer : StructSerializerBase<DbObjectId>
{
    public override DbObjectId Deserialize(BsonDeserializationContext context, BsonDeserializationArgs args)
        => new(context.Reader.ReadObjectId());

    public override void Serialize(BsonSerializationContext context, BsonSerializationArgs args, DbObjectId value)
        => context.Writer.WriteObjectId(value.Value);
}
