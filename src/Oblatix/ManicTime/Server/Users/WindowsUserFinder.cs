/*
 * Finds Windows accounts by account name or security id and builds WindowsUser objects for them.
 * Every found user holds this finder's GetUserDetailsAsync, so details are later read from the
 * local machine and then the domain through System.DirectoryServices. Translation failures give
 * null; directory lookup failures are logged and also give null.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Users;
using Oblatix.ManicTime.Shared.Windows;

namespace Oblatix.ManicTime.Server.Users;

public class WindowsUserFinder : IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    public WindowsUser? Find(string username)
    {
        // A bare name gets the machine's NetBIOS domain prefix: "alice" becomes "DOMAIN\alice",
        // while "DOM\alice" or "alice@dom" pass through unchanged.
        var windowsUsername = username.Contains('\\') || username.Contains('@')
            ? username
            : SharedWindowsHelper.GetMachineNetBiosDomain() + "\\" + username;
        var ntAccount = new NTAccount(windowsUsername);
        try
        {
            // The name goes to a SID and back, so the returned Username is the canonical account
            // name, not the input spelling.
            var securityIdentifier = ntAccount.Translate(typeof(SecurityIdentifier));
            return FindByIdentityReference(securityIdentifier);
        }
        catch (SystemException)
        {
            // Unmapped names and other translation errors, all SystemException subtypes, give
            // null.
            return null;
        }
    }

    [SupportedOSPlatform("windows")]
    public WindowsUser? FindBySecurityId(string securityIdentifier)
    {
        // A malformed SID string makes this constructor throw, and nothing here catches it.
        var securityIdentifierObject = new SecurityIdentifier(securityIdentifier);
        return FindByIdentityReference(securityIdentifierObject);
    }

    [SupportedOSPlatform("windows")]
    public Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
    {
        // Runs the blocking directory queries on the thread pool. If the token is already
        // cancelled, the task is cancelled before it starts.
        return Task.Run(() =>
        {
            try
            {
                // The machine context is tried before the domain. A result with a null display
                // name is skipped even when it has an email.
                foreach (var contextType in new[] { ContextType.Machine, ContextType.Domain })
                {
                    // A cancellation exception from these checks lands in the catch below, so it
                    // is logged and null is returned rather than a cancelled task.
                    cancellationToken.ThrowIfCancellationRequested();
                    var userDetails = GetUserDetails(securityIdentifier, contextType);
                    cancellationToken.ThrowIfCancellationRequested();
                    if (userDetails?.Name is not null)
                    {
                        return userDetails;
                    }
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }

            return null;
        }, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    private UserDetails? GetUserDetails(string securityIdentifier, ContextType contextType)
    {
        try
        {
            // A new context is created and disposed for each query. An unreachable machine or
            // domain is logged and gives null, so the loop goes on to the next context.
            using var principalContext = new PrincipalContext(contextType);
            using var userPrincipal = UserPrincipal.FindByIdentity(principalContext, securityIdentifier);
            if (userPrincipal is not null)
            {
                return new UserDetails(userPrincipal.DisplayName, userPrincipal.EmailAddress);
            }
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
            // Machine or Domain not available
        }
        return null;
    }

    [SupportedOSPlatform("windows")]
    private WindowsUser? FindByIdentityReference(IdentityReference identityReference)
    {
        try
        {
            // An identity that maps to no account gives null. Other exceptions from Translate are
            // not caught here, but Find catches them.
            var ntAccountTranslation = identityReference.Translate(typeof(NTAccount));
            // Passing GetUserDetailsAsync as the delegate lets the WindowsUser fetch its own
            // details later through this finder.
            return new WindowsUser(identityReference.ToString(), ntAccountTranslation.Value, GetUserDetailsAsync);
        }
        catch (IdentityNotMappedException)
        {
            return null;
        }
    }
}
