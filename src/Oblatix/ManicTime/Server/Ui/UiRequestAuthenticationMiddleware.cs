using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Ui;

/// <summary>
/// Signs in a ManicTime user from the request's HTTP Basic credentials and runs the request in their
/// user context. Anonymous calls of an [Authorize] action get 401, a refused operation 403.
/// </summary>
public class UiRequestAuthenticationMiddleware(IUserDatabase userDatabase, PasswordHasher passwordHasher, ServerRoleDatabase serverRoleDatabase,
    IUserContextScopeFactory userContextScopeFactory) : IMiddleware
{
    public async Task InvokeAsync(HttpContext context, RequestDelegate next)
    {
        var user = await SignInAsync(context).ConfigureAwait(false);
        if (user == null)
        {
            var endpoint = context.GetEndpoint();
            if (endpoint?.Metadata.GetMetadata<IAuthorizeData>() != null && endpoint.Metadata.GetMetadata<IAllowAnonymous>() == null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                context.Response.Headers.WWWAuthenticate = "Basic";
                return;
            }

            await next(context).ConfigureAwait(false);
            return;
        }

        var token = AuthorizationToken.ForRoles(await serverRoleDatabase.GetServerRolesForUserAsync(user.UserId, context.RequestAborted).ConfigureAwait(false));
        context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Name, user.Username!)], "Basic"));
        using (userContextScopeFactory.Create(new UserContext(user, token, SettingsScopes.User(user.UserId))))
        {
            try
            {
                await next(context).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException) when (!context.Response.HasStarted)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
            }
        }
    }

    /// <summary>The user of valid credentials; locked, deactivated and deleted users are refused.</summary>
    private async Task<ServerUser?> SignInAsync(HttpContext context)
    {
        if (!AuthenticationHeaderValue.TryParse(context.Request.Headers.Authorization, out var header) || header.Scheme != "Basic" || header.Parameter == null)
            return null;

        string credentials;
        try
        {
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
        }
        catch (FormatException)
        {
            return null;
        }

        var separator = credentials.IndexOf(':');
        if (separator < 0)
            return null;

        var users = await userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", credentials[..separator].ToLowerInvariant()), context.RequestAborted).ConfigureAwait(false);
        var user = users.SingleOrDefault();
        if (user == null || user.Deleted || user.LockSecret != null || user.State == ServerUser.DeactivatedState || user.Password == null)
            return null;

        return passwordHasher.Verify(user.Password, credentials[(separator + 1)..]) ? user : null;
    }
}
