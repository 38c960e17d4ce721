/*
 * Deletes a server user after clearing what refers to them: group timeline memberships, server
 * roles, leaves, notifications, annual leave entries, team memberships, work-time settings,
 * screenshots, user-scoped settings and assignments. The whole sequence is profiled as one task,
 * and the first group of deletions runs inside a user context scope built for this user.
 * Assignment cleanup depends on multitenancy: when enabled, tenant-wide leave types, tag
 * combination lists and all assignments are deleted inside that scope; otherwise only this user's
 * assignments are deleted later. The user record itself is deleted last.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Data;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ProductivityAndCategories;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.ManicTime.Server.Users
{

    public partial class UserService : IUserService
    {
        public async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
        {
            using (Profiler.Task($"{nameof(UserService)}.RemoveAllUserReferences"))
            {
                // The context carries this user, an unset authorization token and the user's
                // settings scope; it is disposed before the team and settings cleanup below.
                using (_userContextScopeFactory.Create(new UserContext(user, AuthorizationToken.NotSet, SettingsScopes.User(user.UserId))))
                {
                    await RemoveUserFromGroupTimelinesAsync(user.UserId, cancellationToken).ConfigureAwait(false);

                    await _serverRoleDatabase.RemoveUserFromAllServerRolesAsync(user.UserId, cancellationToken);

                    await _leaveService.DeleteAllForUserAsync(user.UserId, cancellationToken);

                    await _notificationService.DeleteAllForUser(user.UserId, cancellationToken);

                    // All annual leaves are loaded and filtered in memory by user id, since no
                    // per-user query is used here.
                    var allLeaves = await _annualLeaveDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
                    var allLeavesForUser = allLeaves.Where(a => a.UserId == user.UserId).ToArray();
                    foreach (var leave in allLeavesForUser)
                    {
                        // Each delete is passed CancellationToken.None, so the caller's token does
                        // not reach these individual deletes.
                        await _annualLeaveDatabase.DeleteAsync(leave.Id, CancellationToken.None).ConfigureAwait(false);
                    }

                    // With multitenancy on, these deletes are not filtered by user.
                    if (_multitenancySettings.Enabled)
                    {
                        await _leaveTypeDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                        await _tagCombinationListDatabase.DeleteAllForTenantAsync(cancellationToken).ConfigureAwait(false);

                        using var assignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                        assignmentUpdater.DeleteAll();
                        await assignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                    }
                }

                var teams = await _teamDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);
                foreach (var team in teams)
                {
                    // Only teams that actually contain the user are rewritten; RemoveMember
                    // supplies the team that is saved.
                    if (team.Members.Any(m => m.UserId == user.UserId))
                    {
                        await _teamDatabase.SaveAsync(team.RemoveMember(user.UserId), cancellationToken).ConfigureAwait(false);
                    }
                }

                await RemoveUserFromWorkTimeSettingAsync(user.UserId, cancellationToken).ConfigureAwait(false);

                await _screenshotsDiagnosticsService.DeleteScreenshotsForUserAsync(user.UserId.ToString(), cancellationToken).ConfigureAwait(false);

                // The updater is opened for the "User" scope keyed by the user id as a string.
                using (var userSettings = await _globalAppSettings.GetUpdaterAsync([new SettingsScope("User", user.UserId.ToString())], cancellationToken).ConfigureAwait(false))
                {
                    var allKeys = userSettings.GetAllRootKeys();
                    foreach (var key in allKeys)
                    {
                        userSettings.Delete(key);
                    }

                    // Email report cleanup runs on the same updater, so it is committed together
                    // with the key deletions.
                    userSettings.CollectUserEmailReportGarbage(user.UserId, _logger, _timeProvider);

                    await userSettings.CommitAsync(cancellationToken).ConfigureAwait(false);
                }

                if (_multitenancySettings.Enabled == false)
                {
                    using var serverAssignmentUpdater = await _assignmentUpdaterFactory.CreateAsync(cancellationToken).ConfigureAwait(false);
                    // Without multitenancy, only assignments whose UserId matches this user are
                    // removed.
                    serverAssignmentUpdater.DeleteRange(a => a.UserId == user.UserId);
                    await serverAssignmentUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }

                // Deleting the user record comes after all other removals, so an exception in any
                // earlier step leaves the user in place.
                await _userDatabase.DeleteAsync(user.UserId, cancellationToken).ConfigureAwait(false);
            }
        }
    }

}
