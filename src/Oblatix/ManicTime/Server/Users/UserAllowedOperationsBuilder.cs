using System.Collections.Generic;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

/// <summary>
/// The rules of which admin actions the current user may take on a user.
/// </summary>
public class UserAllowedOperationsBuilder(string authenticationType, int currentUserId, bool isUserCountBelowLimit)
{
    public IReadOnlySet<ServerUserOperation> Build(ServerUser user)
    {
        var operations = new HashSet<ServerUserOperation>();
        if (user.Deleted)
            return operations;

        if (authenticationType == "ManicTime" && user.UserType == "ManicTime")
        {
            operations.Add(ServerUserOperation.ChangeEmail);
            operations.Add(ServerUserOperation.ResetPassword);
        }

        if (user.UserId != currentUserId)
        {
            operations.Add(ServerUserOperation.Deactivate);
            operations.Add(ServerUserOperation.Delete);
        }

        if (user.State != ServerUser.ActiveState && isUserCountBelowLimit)
            operations.Add(ServerUserOperation.Activate);

        return operations;
    }
}
