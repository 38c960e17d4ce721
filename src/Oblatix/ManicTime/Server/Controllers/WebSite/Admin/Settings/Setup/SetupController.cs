/*
 * Serves the admin endpoints that build a client deployment settings file. GET returns the stored
 * deployment content after normalizing it. checkUser reports whether a client account would
 * authenticate. POST sends the file as a downloadable JSON attachment. Every action first asserts
 * the CreateSetup operation on the current token and reads a fresh snapshot of the global
 * settings. User checks go to the user database under ManicTime authentication and to Windows
 * credential validation otherwise.
 */
using System.Runtime.Versioning;
using System.DirectoryServices.AccountManagement;
using System.Runtime;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using Environment = System.Environment;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup
{
   /// <summary>
   /// There is no class-level [Authorize]; each action carries its own attribute.
   /// </summary>
   [Route("ui-api/setup")]
   public class SetupController : Controller
   {
      private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
      private readonly GlobalAppSettings _globalAppSettings;
      private readonly IUserDatabase _userDatabase;
      private readonly ILogger<SetupController> _logger;

      public SetupController(
         IAuthorizationTokenAccessor authorizationTokenAccessor,
         GlobalAppSettings globalAppSettings,
         IUserDatabase userDatabase,
         ILogger<SetupController> logger)
      {
         _authorizationTokenAccessor = authorizationTokenAccessor;
         _globalAppSettings = globalAppSettings;
         _userDatabase = userDatabase;
         _logger = logger;
      }

      [HttpGet("")]
      [Authorize]
      public DeploymentFileDto Get()
      {
         _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
         var deploymentFile = _globalAppSettings.GetSnapshot().GetDeploymentContent();
         // GET normalizes with true, while checkUser below normalizes with false.
         DeploymentFileUtil.Normalize(deploymentFile, true);
         return deploymentFile;
      }

      [HttpGet("checkUser")]
      [Authorize]
      public async Task<object> CheckUser(string clientUsername, string clientPassword, bool updateClientPassword, CancellationToken cancellationToken)
      {
         _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
         try
         {
            // A null or empty username is reported as Invalid before any settings are read.
            if (string.IsNullOrEmpty(clientUsername))
            {
               return ClientValidStatus.Invalid;
            }

            var snapshot = _globalAppSettings.GetSnapshot();
            if (snapshot.AuthenticationType() == "ManicTime")
            {
               // Looks up ManicTime-type users by the lowercased name, so "Alice" queries "alice".
               var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()), cancellationToken);

               if (users.Length != 0)
               {
                  // SingleOrDefault throws if more than one unlocked user matches; the catch below
                  // turns that into Invalid.
                  var user = users.SingleOrDefault(a => a.LockSecret == null);
                  // When users match but every one has a LockSecret, the result is Locked.
                  return user != null ? ClientValidStatus.Successful : ClientValidStatus.Locked;
               }

               return ClientValidStatus.Invalid;
            }

            var values = clientUsername.Split('\\');

            if (values.Length == 2)
            {
               // When the password is not being updated, the supplied one is replaced by the
               // server password stored in the deployment file. That value is null if the file or
               // its Server section is missing.
               if (!updateClientPassword)
               {
                  var deploymentFile = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                  DeploymentFileUtil.Normalize(deploymentFile, false);
                  clientPassword = deploymentFile?.Server?.Password;
               }

               return CheckWindowsUser(values[0], values[1], clientPassword) ? ClientValidStatus.Successful : ClientValidStatus.Invalid;
            }

            return ClientValidStatus.Invalid;
         }
         catch (Exception e)
         {
            // Every failure is logged and reported to the caller as Invalid instead of an error
            // response.
            _logger.LogError(e, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
         }
      }

      [SupportedOSPlatform("windows")]
      private bool CheckWindowsUser(string domain, string userName, string password)
      {
         // A domain equal to the machine name, compared case-insensitively, validates against
         // local machine accounts. Any other domain validates against that domain.
         var context = domain.EqualsIgnoringCase(Environment.MachineName) ? ContextType.Machine : ContextType.Domain;
         try
         {
            using var principalContext = new PrincipalContext(context, domain);
            return principalContext.ValidateCredentials(userName, password);
         }
         catch (Exception e)
         {
            _logger.LogError(e, "Error checking Windows user {user}", userName);
            return false;
         }
      }

      [HttpPost("")]
      [Authorize]
      public object Post(CancellationToken cancellationToken)
      {
         _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
         // The headers are set before the result is built, so the browser saves the body as
         // ManicTimeTrackerSettings.json.
         Response.ContentType = MediaTypes.ApplicationJson;
         Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");
         // Missing deployment content yields an empty DTO and an empty Server section, so a file
         // is still produced.
         var file = _globalAppSettings.GetSnapshot().GetDeploymentContent() ?? new DeploymentFileDto();
         var server = file.Server ??= new ClientSettingsServerDto();

         if (server.Url == null)
         {
            server.Url = $"{Request.Scheme}://{Request.Host}";
         }

         // Every downloaded file gets _override set to "forbid". The stored snapshot object is
         // modified in place.
         file._override = "forbid";
         // Output is indented and camelCased, and properties with null values are omitted.
         return Json(file, new JsonSerializerSettings
         {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
         });
      }
   }
}
