/*
 * Declares the user data-access contract: creating, reading (by id, email or username), querying,
 * updating and deleting DravonixUser records.
 */
using System.Threading.Tasks;
using Dravonix.Common.Users;
using Dravonix.Common.Interfaces;
using OElite.Data;

namespace Dravonix.Data.Interfaces;

public interface IUserRepository : IDataRepository<DravonixDbCentre>
{
    Task<DravonixUser> CreateUserAsync(DravonixUser user);
    Task<DravonixUser> GetByIdAsync(string userId);
    Task<DravonixUserCollection> QueryUsersAsync(UserQuery query);
    Task<DravonixUser> UpdateUserAsync(DravonixUser user);
    /// <summary>
    /// Selects what to delete by a UserQuery rather than by a single id.
    /// </summary>
    Task<bool> DeleteUserAsync(UserQuery query);
    /// <summary>
    /// Takes a DbObjectId plus a tenant context, unlike the string-id overload.
    /// </summary>
    Task<DravonixUser> GetByIdAsync(OElite.DbObjectId id, ITenantContext tenantContext);
    Task<DravonixUser> GetByEmailAsync(string email);
    Task<DravonixUser> GetByUsernameAsync(string username);

    Task<DravonixUser> CreateAsync(DravonixUser user);
    Task<DravonixUser> UpdateAsync(DravonixUser user);
}
