/*
 * Exercises the user repository against its own database: creating users, fetching them by UserId,
 * id, email and username, querying them with UserQuery and deleting them by query. The first test
 * expects the id lookup with a context to find nothing for another tenant. It also expects the
 * email filter in a query to ignore case. The second test checks that TotalCount counts every
 * match regardless of Skip and Limit, and that a delete query removes only users that match all of
 * its criteria.
 */
using Dravonix.Common.Users;
using Dravonix.Data.Users;
using OElite;

namespace Dravonix.Data.Tests;

public class UserRepositoryTests
{
    private readonly UserRepository _users;

    public UserRepositoryTests()
    {
        var centre = TestDb.NewCentre(out var config);
        _users = new UserRepository(centre, config);
    }

    [Fact]
    public async Task Users_create_get_query_update_and_delete()
    {
        var tenant = DbObjectId.NewId();
        var ann = await _users.CreateUserAsync(new DravonixUser
        {
            UserId = "u1", Email = "Ann@X.com", Username = "ann", IsActive = true, OwnerTenantId = tenant
        });
        Assert.False(ann.Id.IsNullOrEmpty());
        Assert.Equal(ann.Id, (await _users.GetByIdAsync("u1"))!.Id);
        Assert.Equal(ann.Id, (await _users.GetByIdAsync(ann.Id, new TestContext(tenant)))!.Id);
        Assert.Null(await _users.GetByIdAsync(ann.Id, TestContext.NewTenant()));
        Assert.Equal(ann.Id, (await _users.GetByEmailAsync("Ann@X.com"))!.Id);
        Assert.Equal(ann.Id, (await _users.GetByUsernameAsync("ann"))!.Id);

        ann.IsVerified = true;
        await _users.UpdateUserAsync(ann);
        var found = await _users.QueryUsersAsync(new UserQuery { Email = "ANN@x.com", IsVerified = true });
        Assert.Equal("u1", Assert.Single(found.Items).UserId);
        Assert.Equal(1, found.TotalCount);

        Assert.True(await _users.DeleteUserAsync(new UserQuery { UserId = "u1" }));
        Assert.Null(await _users.GetByIdAsync("u1"));
    }

    [Fact]
    public async Task Query_total_counts_every_match_and_delete_takes_only_matches()
    {
        for (var i = 1; i <= 5; i++)
            await _users.CreateUserAsync(new DravonixUser { UserId = "u" + i, Username = "n" + i, IsActive = i != 5 });

        // Four of the five users are active, so skipping one and taking two returns two rows,
        // while the total still reports all four.
        var page = await _users.QueryUsersAsync(new UserQuery { IsActive = true, Limit = 2, Skip = 1 });
        Assert.Equal(2, page.Items.Count);
        Assert.Equal(4, page.TotalCount);
        Assert.Equal(1, (await _users.QueryUsersAsync(new UserQuery { Username = "n3", IsActive = true })).TotalCount);
        Assert.Empty(await _users.QueryUsersAsync(new UserQuery { Username = "n5", IsActive = true }));

        // u5 exists but is inactive, so a query that requires both fields matches nothing and the
        // delete reports false.
        Assert.False(await _users.DeleteUserAsync(new UserQuery { UserId = "u5", IsActive = true }));
        Assert.True(await _users.DeleteUserAsync(new UserQuery { IsActive = false }));
        Assert.Null(await _users.GetByIdAsync("u5"));
        Assert.Equal(4, (await _users.QueryUsersAsync(new UserQuery())).TotalCount);
        // Skip 4 leaves an empty page, but the total still counts all 4 users.
        Assert.Equal(4, (await _users.QueryUsersAsync(new UserQuery { Skip = 4 })).TotalCount);
    }
}
