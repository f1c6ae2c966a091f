// Stand-in for OElite.Data.Entities (OElite's packages are not served): a fetched page of entities.
namespace OElite.Data.Entities;

public class EntityCollection<T> : List<T>
{
    /// <summary>Count of all records matching the query, set when the fetch asks for it.</summary>
    public int TotalRecordsCount { get; set; }
}
