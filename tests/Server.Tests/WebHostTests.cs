using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup;
using Oblatix.ManicTime.Server.Users;

namespace Server.Tests;

public class WebHostTests
{
    [Fact]
    public async Task StartAndStop_WritesConsoleLines_MakesFolders_AnswersUrl_StoresDataProtectionKey()
    {
        using var server = new RunningServer(false);

        // An unknown path gives 404, which also shows the host is up and answering.
        Assert.Equal(HttpStatusCode.NotFound, (await server.Client(null).GetAsync("/none")).StatusCode);
        Assert.True(Directory.Exists(Path.Combine(server.DataDir, "Logs")));
        // Exactly one data protection key file is expected after start-up.
        var key = Assert.Single(Directory.GetFiles(Path.Combine(server.DataDir, "Keys")));
        Assert.EndsWith(".dat", key);
        // Stop comes before reading the output so the stop lines are already written.
        server.Stop();

        var lines = server.ConsoleOutput.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Contains(lines, l => l.StartsWith("ManicTime Server ") && l.EndsWith(" started."));
        Assert.EndsWith(" stopped.", lines[^1]);
        Assert.Contains("Application stopped.", File.ReadAllText(Path.Combine(server.DataDir, "Logs", "Server.log")));
    }

    [Fact]
    public void JsonArgument_WritesConsoleEntriesAsJson()
    {
        using var server = new RunningServer(false, "--json");
        server.Stop();

        // With --json every console line is a JSON object, and the last one is the stop entry.
        var stopped = JObject.Parse(server.ConsoleOutput.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)[^1]);
        Assert.Equal("Info", (string?)stopped["Type"]);
        Assert.EndsWith(" stopped.", (string?)stopped["Message"]);
    }

    [Fact]
    public async Task Anonymous401_WrongPassword401_UserWithoutOperation403()
    {
        using var server = new RunningServer(true);
        // The user is created through a second composition on the same data folder and is disposed
        // before the requests.
        using (var c = new Composition($"--DataDir={server.DataDir}"))
            await UserServiceTests.CreateActiveUser(c, "user@example.com", "pass");

        // Anonymous and wrong-password requests get 401, while a signed-in user lacking the
        // operation gets 403.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client(null).GetAsync("ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.Client("admin@example.com", "wrong").GetAsync("ui-api/setup")).StatusCode);
        var user = server.Client("user@example.com", "pass");
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("ui-api/setup")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("ui-api/setup", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("ui-api/setup/checkUser?clientUsername=admin@example.com")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true", null)).StatusCode);
        // A plain user may read the license, and with none stored the answer is 204.
        Assert.Equal(HttpStatusCode.NoContent, (await user.GetAsync("ui-api/license")).StatusCode);
    }

    [Fact]
    public async Task ScreenshotSettings_SavedAndReadBack_DisablingKeepsTheRest()
    {
        using var server = new RunningServer(true);
        var admin = server.Client();

        (await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false&daysLimitValue=30", null)).EnsureSuccessStatusCode();
        Assert.Equal("""{"enabled":true,"dir":"/shots","keepDays":30}""", await admin.GetStringAsync("ui-api/screenshotsSettings"));

        (await admin.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null)).EnsureSuccessStatusCode();
        Assert.Equal("""{"enabled":false,"dir":"/shots","keepDays":30}""", await admin.GetStringAsync("ui-api/screenshotsSettings"));
    }

    [Fact]
    public async Task Setup_DownloadFillsUrl_GetHidesPassword_CheckUserTellsStatus()
    {
        using var server = new RunningServer(true);
        var admin = server.Client();
        using (var c = new Composition($"--DataDir={server.DataDir}"))
        {
            var service = c.Get<UserService>();
            // A lock secret makes this user report as Locked in the check below.
            await service.CreateUserAsync(service.CreateUserSource("locked@example.com", lockSecret: "lock"), default);
        }

        var download = await admin.PostAsync("ui-api/setup", null);
        // The header may be on the content or on the response, so both are read.
        Assert.Equal("attachment; filename=ManicTimeTrackerSettings.json", download.Content.Headers.ContentDisposition?.ToString() ?? download.Headers.GetValues("Content-Disposition").Single());
        // DeepEquals compares the JSON structure, so property order and spacing don't matter.
        Assert.True(JToken.DeepEquals(JObject.Parse($$"""{"server":{"url":"{{server.Url}}"},"_override":"forbid"}"""), JObject.Parse(await download.Content.ReadAsStringAsync())));

        File.WriteAllText(Path.Combine(server.DataDir, "ManicTimeTrackerSettings.json"), JsonConvert.SerializeObject(new DeploymentFileDto { Server = new ClientSettingsServerDto { Url = "http://server", Password = "p" } }));
        var file = JObject.Parse(await admin.GetStringAsync("ui-api/setup"));
        Assert.Equal("http://server", (string?)file["server"]!["url"]);
        // The stored file holds a password, but GET returns it without one.
        Assert.Null((string?)file["server"]!["password"]);

        // The endpoint answers with the enum value as integer text.
        async Task<ClientValidStatus> Check(string username) => (ClientValidStatus)int.Parse(await admin.GetStringAsync("ui-api/setup/checkUser?clientUsername=" + username));
        Assert.Equal(ClientValidStatus.Successful, await Check("Admin@example.com"));
        Assert.Equal(ClientValidStatus.Locked, await Check("locked@example.com"));
        Assert.Equal(ClientValidStatus.Invalid, await Check("nobody@example.com"));
        Assert.Equal(ClientValidStatus.Invalid, await Check(""));
    }

    [Fact]
    public async Task License_NoneStored_PostTrialWritesIt_UnknownTypeWritesNothing()
    {
        using var server = new RunningServer(true);
        var admin = server.Client();
        var deploymentFile = Path.Combine(server.DataDir, "ManicTimeTrackerSettings.json");

        Assert.Equal(HttpStatusCode.NoContent, (await admin.GetAsync("ui-api/license")).StatusCode);
        (await admin.PostAsync("ui-api/license", new StringContent("""{"licenseType":"other"}""", null, "application/json"))).EnsureSuccessStatusCode();
        Assert.False(File.Exists(deploymentFile));

        (await admin.PostAsync("ui-api/license", new StringContent("""{"licenseType":"trial"}""", null, "application/json"))).EnsureSuccessStatusCode();
        // A trial writes the license as the formatted empty TagCombination.
        Assert.Equal(TagCombination.Empty.Format(), JsonConvert.DeserializeObject<DeploymentFileDto>(File.ReadAllText(deploymentFile))!.Licensing!.License);
    }
}
