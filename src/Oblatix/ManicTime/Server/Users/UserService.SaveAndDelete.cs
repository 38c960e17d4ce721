/*
 * Handles deleting and saving user accounts through the user database. There are also private
 * helpers that remove one user's entries from the global work-time settings and delete the
 * timelines whose group user is that user. Delete looks the account up by id, marks it deleted if
 * needed, and then runs the reference cleanup. SaveAsync matches on UPN to decide whether to
 * create a record or update one.
 */
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users
{
	public partial class UserService : IUserService
	{
		public async Task Delete(int userId, CancellationToken cancellationToken)
		{
			using (Profiler.Task(nameof(UserService), nameof(Delete)))
			{
				var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken: cancellationToken).ConfigureAwait(false);
				// SingleOrDefault throws if the id query returns more than one account.
				var user = users.SingleOrDefault();
				// A missing account is a no-op; the cleanup removes the account at its end, so
				// repeated deletes do nothing.
				if (user == null)
					return;

				// An account already flagged deleted is not saved again, so a repeated call only
				// reruns the cleanup.
				if (!user.Deleted)
					await _userDatabase.SaveAsync(updatedUser: user.Delete(), cancellationToken: cancellationToken).ConfigureAwait(false);
				// The account is saved as deleted first; if this cleanup throws, the account stays
				// and a later call runs the cleanup again.
				await RemoveAllUserReferencesAsync(user, cancellationToken);
			}
		}

		public async Task<ServerUser> SaveAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
		{
			using (Profiler.Task(nameof(UserService), nameof(SaveAsync)))
			{
				var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserMatchingUpn(manicTimeUser.Upn), cancellationToken: cancellationToken).ConfigureAwait(false);
				// Two accounts sharing a UPN make SingleOrDefault throw instead of picking one.
				var user = users.SingleOrDefault();

				// A new user gets NoId and the current UTC time as last-seen. An existing user
				// keeps its id and stored last-seen, so a profile save does not reset when the
				// user was last seen.
				var updated = user == null ?
					manicTimeUser.ToServerUser(ServerUser.NoId, DateTime.UtcNow) :
					manicTimeUser.ToServerUser(user.UserId, user.LastSeen);

				return await _userDatabase.SaveAsync(updated, cancellationToken: cancellationToken).ConfigureAwait(false);
			}
		}

		#region private members

		private async Task RemoveUserFromWorkTimeSettingAsync(int userId, CancellationToken cancellationToken)
		{
			// The scoped updater is used only when authentication is OpenIdConnect and
			// multitenancy is enabled. Otherwise the global-scope updater is used.
			var appSettings = _globalAppSettings.GetSnapshot();
			using IGlobalAppSettingsUpdater updater = appSettings.AuthenticationType() == "OpenIdConnect" && appSettings.MultitenancyEnabled()
				? await _globalAppSettings.GetUpdaterAsync()
				: await _globalAppSettings.GetUpdaterForGlobalScopeAsync();
			var customWorkTime = updater.GetWorkTimeCustomWorkTime();
			// ToArray takes a snapshot before RemoveRange changes the same list.
			var customWorkTimeItems = customWorkTime.Where(x => x.UserId == userId).ToArray();

			// Nothing is committed when the user has no custom work-time entries.
			if (customWorkTimeItems.Any())
			{
				customWorkTime.RemoveRange(customWorkTimeItems);
				updater.SetWorkTimeCustomWorkTime(customWorkTime);
				await updater.CommitAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
			}
		}

		private async Task RemoveUserFromGroupTimelinesAsync(int userId, CancellationToken cancellationToken)
		{
			var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);
			var groupTimelines = timelines
				.Where(x => x.GroupUserId == userId);

			// Timelines are deleted one at a time, so a failure partway through keeps the earlier
			// deletions.
			foreach (var timeline in groupTimelines)
				await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", systemEnvironment: null, cancellationToken).ConfigureAwait(false);
		}

		#endregion
	}
}
