/*
 * Stores and looks up user records in the Users collection exposed by the database centre from the
 * base repository. Each lookup starts from DbCentre.Users, narrows it with Where and then takes
 * the first match or fetches the result. QueryUsersAsync and DeleteUserAsync share the same five
 * optional filters, each added only when it is set. CreateAsync and UpdateAsync delegate to
 * CreateUserAsync and UpdateUserAsync, so changes to those two carry over to both entry points.
 */
using System.Linq.Expressions;
using Dravonix.Common.Interfaces;
using Dravonix.Common.Infrastructure;
using Dravonix.Common.Users;
using Dravonix.Data.Interfaces;
using OElite;
using OElite.Restme.MongoDb;

namespace Dravonix.Data.Users
{
    public class UserRepository : DravonixDbRepository, IUserRepository
    {
        public UserRepository(DravonixDbCentre dbCentre, DravonixAppConfig appConfig)
            : base(dbCentre, appConfig)
        {
        }

        /// <summary>
        /// Assigns a new DbObjectId when the user has no Id, then writes it with ReplaceAsync
        /// passing true, whereas UpdateUserAsync passes false. The same instance is returned with
        /// its Id filled in.
        /// </summary>
        public async Task<DravonixUser> CreateUserAsync(DravonixUser user)
        {
            if (user.Id.IsNullOrEmpty())
            {
                user.Id = DbObjectId.NewId();
            }
            await DbCentre.Users.ReplaceAsync(user, true);
            return user;
        }

        /// <summary>
        /// Matches on UserId, not on the Id object id; the tenant-scoped overload further down
        /// matches Id.
        /// </summary>
        public async Task<DravonixUser?> GetByIdAsync(string userId)
        {
            return await DbCentre.Users
                .Where(u => u.UserId == userId)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Every filter that is set narrows the query, so they combine as AND; a null or empty
        /// string, or a flag without a value, adds no condition. Email is lowercased before
        /// comparing, so a match needs the stored email to be lowercase.
        /// </summary>
        public async Task<DravonixUserCollection> QueryUsersAsync(UserQuery query)
        {
            var users = DbCentre.Users;

            if (!string.IsNullOrEmpty(query.UserId))
            {
                users = users.Where(u => u.UserId == query.UserId);
            }

            if (!string.IsNullOrEmpty(query.Email))
            {
                users = users.Where(u => u.Email == query.Email.ToLowerInvariant());
            }

            if (!string.IsNullOrEmpty(query.Username))
            {
                users = users.Where(u => u.Username == query.Username);
            }

            if (query.IsActive.HasValue)
            {
                users = users.Where(u => u.IsActive == query.IsActive.Value);
            }

            if (query.IsVerified.HasValue)
            {
                users = users.Where(u => u.IsVerified == query.IsVerified.Value);
            }

            // apply limit and skip when provided
            if (query.Limit.HasValue)
            {
                users = users.Limit(query.Limit.Value);
            }

            if (query.Skip.HasValue)
            {
                users = users.Skip(query.Skip.Value);
            }

            // fetch matching users
            var collection = await users.FetchAsync<DravonixUser, DravonixUserCollection>();

            // calculate total count without limit/skip
            long total = 0;
            // total is counted only when the page has items or Skip is positive; for an empty page
            // with Skip unset or zero it stays 0.
            if (collection.Items is { Count: > 0 } || query.Skip > 0)
            {
                total = await users.CountAsync();
            }

            // CountAsync yields a long, which is cast to int for TotalCount.
            collection.TotalCount = (int)total;
            return collection;
        }

        public async Task<DravonixUser> UpdateUserAsync(DravonixUser user)
        {
            // Stamps the update time in UTC on the passed instance before writing, so the caller's
            // object carries the saved value.
            user.UpdatedOnUtc = DateTime.UtcNow;
            await DbCentre.Users.ReplaceAsync(user, false);
            return user;
        }

        /// <summary>
        /// Uses the same filters as QueryUsersAsync but ignores Limit and Skip. Returns true when
        /// at least one record was removed and false when nothing matched.
        /// </summary>
        public async Task<bool> DeleteUserAsync(UserQuery query)
        {
            var users = DbCentre.Users;

            // apply simple filters if provided
            if (!string.IsNullOrEmpty(query.UserId))
            {
                users = users.Where(u => u.UserId == query.UserId);
            }

            if (!string.IsNullOrEmpty(query.Email))
            {
                users = users.Where(u => u.Email == query.Email.ToLowerInvariant());
            }

            if (!string.IsNullOrEmpty(query.Username))
            {
                users = users.Where(u => u.Username == query.Username);
            }

            if (query.IsActive.HasValue)
            {
                users = users.Where(u => u.IsActive == query.IsActive.Value);
            }

            if (query.IsVerified.HasValue)
            {
                users = users.Where(u => u.IsVerified == query.IsVerified.Value);
            }

            var deleteResult = await users.Delete().ExecuteAsync();
            return deleteResult.DeletedCount > 0;
        }

        /// <summary>
        /// Needs the tenant context to carry a current tenant id. A user owned by another tenant
        /// gives no match even when its Id is right.
        /// </summary>
        public async Task<DravonixUser?> GetByIdAsync(DbObjectId id, ITenantContext tenantContext)
        {
            return await DbCentre.Users
                .Where(u => u.Id == id &&
                            u.OwnerTenantId == tenantContext.CurrentTenantId!.Value)
                .FetchAsync();
        }

        /// <summary>
        /// Lowercases the input before matching, the same as the Email filter in QueryUsersAsync.
        /// </summary>
        public async Task<DravonixUser?> GetByEmailAsync(string email)
        {
            return await DbCentre.Users
                .Where(u => u.Email == email.ToLowerInvariant())
                .FetchAsync();
        }

        public async Task<DravonixUser?> GetByUsernameAsync(string username)
        {
            return await DbCentre.Users
                .Where(u => u.Username == username)
                .FetchAsync();
        }

        /// <summary>
        /// Delegates to CreateUserAsync, so the Id assignment for users without one applies here
        /// too.
        /// </summary>
        public async Task<DravonixUser> CreateAsync(DravonixUser user)
        {
            return await this.CreateUserAsync(user);
        }

        public async Task<DravonixUser> UpdateAsync(DravonixUser user)
        {
            return await this.UpdateUserAsync(user);
        }
    }
}
