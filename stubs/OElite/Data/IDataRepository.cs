// Stand-in for OElite.Data (OElite's packages are not served): the marker base of the repository interfaces.
namespace OElite.Data;

public interface IDataRepository<TDbCentre>
{
}
