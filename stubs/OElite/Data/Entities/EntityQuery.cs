// Stand-in for OElite.Data.Entities (OElite's packages are not served): paging and sorting of a query.
namespace OElite.Data.Entities;

public class EntityQuery
{
    /// <summary>Zero-based page index.</summary>
    public int PageIndex { get; set; }
    public int PageSize { get; set; } = 50;
    public string? SortBy { get; set; }
    /// <summary>"asc" or "desc".</summary>
    public string? SortDirection { get; set; }
    public bool ExpectTotalCount { get; set; }
    public int Skip => PageIndex * PageSize;
    public int Take => PageSize;
}
