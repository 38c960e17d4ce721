using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.Users;

public interface IUserDatabase
{
    Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

    /// <summary>Inserts a user with NoId; returns the saved user with its id.</summary>
    Task<ServerUser> SaveAsync(ServerUser updatedUser, CancellationToken cancellationToken);

    /// <summary>The users that are not deleted.</summary>
    Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

    /// <summary>The users of these ids that are not deleted.</summary>
    Task<ServerUser[]> GetUsersAsync(CancellationToken cancellationToken, params int[] userIds);

    Task DeleteAsync(int userId, CancellationToken cancellationToken);

    /// <summary>Clears the password reset secrets whose date has passed.</summary>
    Task RemoveExpiredPasswordResetsAsync(CancellationToken cancellationToken);
}
