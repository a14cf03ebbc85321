/*
 * Exercises the web API end to end through in-memory hosts started by TestApp, checking status
 * codes, authorization and which data survives a restart. Several tests start hosts one after
 * another, and the only state passed between them is the files on disk, so each later host must
 * read what an earlier one wrote. Credentials come from TestApp.Login, TestApp.Pass and
 * TestApp.Auth. Helpers called on the client, such as SaveServersAsync, PostJsonAsync and
 * PushAsync, build the requests, and TestApp.WithAuth wraps a payload with the login pair.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using MiroNex.Settings;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using Newtonsoft.Json.Linq;

namespace MiroNex.Tests;

public class WebApiTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so the stored files are wiped before each one
    /// and nothing written by an earlier test leaks into the next.
    /// </summary>
    public WebApiTests()
    {
        TestApp.ClearFiles();
    }

    [Fact]
    public async Task Start_ServesIndexAndRedirectsUnknownPaths()
    {
        using var host = TestApp.Start();
        var client = host.GetTestClient();

        var index = await client.GetStringAsync("/");
        Assert.Contains("MiroNex", index);

        // The test client returns the redirect response instead of following it, so the status and
        // the Location header can be checked directly.
        var unknown = await client.GetAsync("/nowhere");
        Assert.Equal(HttpStatusCode.Redirect, unknown.StatusCode);
        Assert.Equal("/index.html", unknown.Headers.Location.ToString());

        // Starting the host alone is enough to create the log folder under the application
        // directory and brand.
        Assert.True(Directory.Exists(Path.Combine(MonitoringGlobals.AppDirectory, MonitoringGlobals.Brand, "Logs_MiroNex")));
    }

    [Fact]
    public async Task SignIn_ChecksPairAndKeepsNewPairAfterRestart()
    {
        // Posts a change of sign-in pair to admin/secret, proving it with the current login and
        // the given password.
        static Task<HttpResponseMessage> SetAuthAsync(HttpClient client, string pass) => client.PostAsync("/api/SetAuth",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = TestApp.Login, ["pass"] = pass, ["newLogin"] = "admin", ["newPass"] = "secret" }));

        using (var host = TestApp.Start())
        {
            var client = host.GetTestClient();
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/CheckAuthInfo?" + TestApp.Auth)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/CheckAuthInfo?login=root&pass=wrong")).StatusCode);
            // A wrong current password must be refused and leave the stored pair unchanged, so the
            // next call still needs TestApp.Pass.
            Assert.Equal(HttpStatusCode.Unauthorized, (await SetAuthAsync(client, "wrong")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await SetAuthAsync(client, TestApp.Pass)).StatusCode);
            // Salted, not the SHA-1 hex that clients send.
            Assert.DoesNotContain("e5e9fa1ba31ecd1ae84f75caaa474f3a663f05f4", File.ReadAllText(MonitoringGlobals.AuthFile));
        }

        // The first host is disposed before this one starts, so this host has only the saved file
        // to go on: the new pair works and the old one is rejected.
        using (var host = TestApp.Start())
        {
            var client = host.GetTestClient();
            // SHA-1 of "secret".
            var newAuth = "login=admin&pass=e5e9fa1ba31ecd1ae84f75caaa474f3a663f05f4";
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/CheckAuthInfo?" + newAuth)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/CheckAuthInfo?" + TestApp.Auth)).StatusCode);
        }

        // A file saved before the salt still signs in.
        File.WriteAllText(MonitoringGlobals.AuthFile, "{\"UserName\":\"root\",\"PassHash\":\"" + TestApp.Pass + "\"}");
        // The file is overwritten between hosts, so this host sees only the hand-written pair,
        // whose PassHash is TestApp.Pass itself.
        using (var host = TestApp.Start())
            Assert.Equal(HttpStatusCode.OK, (await host.GetTestClient().GetAsync("/api/CheckAuthInfo?" + TestApp.Auth)).StatusCode);
    }

    [Fact]
    public async Task Language_IsKeptAfterRestart()
    {
        using (var host = TestApp.Start())
        {
            var client = host.GetTestClient();
            // The language set by one host has to reach disk, because the second host below reads
            // it back without setting it.
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/ChangeLanguage?newLanguage=ru")).StatusCode);
            Assert.Equal("ru", await client.GetStringAsync("/api/GetLanguage"));
        }

        using (var host = TestApp.Start())
            Assert.Equal("ru", await host.GetTestClient().GetStringAsync("/api/GetLanguage"));
    }

    [Fact]
    public async Task Structure_SavesMovesAndDetachesServersAcrossRestart()
    {
        // The servers a and b are saved first, with the camera belonging to a. Then b moves into a
        // second system alongside c, and c is detached.
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), camera = Guid.NewGuid();
        using (var host = TestApp.Start())
        {
            var client = host.GetTestClient();
            Assert.Equal(HttpStatusCode.OK, (await client.SaveServersAsync(TestApp.Server(a, "a", camera), TestApp.Server(b, "b"))).StatusCode);
            // A server saved in another system leaves its old one.
            Assert.Equal(HttpStatusCode.OK, (await client.SaveServersAsync(TestApp.Server(b, "b2"), TestApp.Server(c, "c"))).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await client.PostJsonAsync("/api/DetachServer", TestApp.WithAuth(c.ToString()))).StatusCode);
            // This detach uses a wrong password, so it is refused and a stays in the structure.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostJsonAsync("/api/DetachServer", new { Login = "root", Password = "wrong", Data = a.ToString() })).StatusCode);
        }

        using (var host = TestApp.Start())
        {
            var structure = host.Services.GetRequiredService<IMonitoringStructureProvider>();
            // OrderBy on a bool puts false before true, so a comes first and b second whatever the
            // stored order. c is absent because it was detached.
            Assert.Equal(new[] { a, b }, structure.Servers.OrderBy(id => id == b));
            // The second save renamed b, and the later name wins.
            Assert.Equal("b2", structure.GetServerNameById(b));
            // Saving b in another system must not strip a's cameras.
            Assert.Equal(new[] { camera }, structure.GetCamerasByServerId(a));
            // An unknown or detached server yields an empty camera list, not an exception.
            Assert.Empty(structure.GetCamerasByServerId(c));

            // Lookups run on the detector's thread while requests save systems.
            var saving = Task.Run(() =>
            {
                // 200 saves run on another thread while this thread keeps looking up random camera
                // ids. Every lookup must return an empty string and must not throw while the
                // structure is being changed.
                for (var i = 0; i < 200; i++)
                    structure.SaveMonitoringServers(new MonitoringStructureInfo(Guid.NewGuid(), new List<MonitoringServerInfo> { new MonitoringServerInfo("s" + i, "127.0.0.5", Guid.NewGuid(), new List<MonitoringCameraInfo>()) }));
            });
            while (!saving.IsCompleted)
                Assert.Equal(string.Empty, structure.GetCameraNameById(Guid.NewGuid()));
            // Awaiting the task rethrows any exception raised inside the saving loop.
            await saving;
        }
    }

    [Fact]
    public async Task AgentPush_PlainAndGzipped_IsShownWholeAndFiltered()
    {
        using var host = TestApp.Start();
        var client = host.GetTestClient();
        // plain is pushed as uncompressed JSON, zipped is pushed as a gzip body, and down is
        // pushed with no server info.
        Guid plain = Guid.NewGuid(), zipped = Guid.NewGuid(), down = Guid.NewGuid(), camera1 = Guid.NewGuid(), camera2 = Guid.NewGuid();
        var serverInfo = new
        {
            ServerVersion = "1.0",
            Cameras = new[] { new { Id = camera1, Name = "one", Status = "Ok", StreamsStatuses = (object)null }, new { Id = camera2, Name = "two", Status = "Ok", StreamsStatuses = (object)null } }
        };

        // The third argument overrides the password, so the same push with "wrong" is refused.
        Assert.Equal(HttpStatusCode.OK, (await client.PushAsync(plain, serverInfo)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PushAsync(plain, serverInfo, "wrong")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PushAsync(down, null)).StatusCode);

        var body = JsonConvert.SerializeObject(TestApp.WithAuth(new { ServerId = zipped, ServerInfo = serverInfo, Cameras = new object[0] }));
        var zippedBody = new MemoryStream();
        // leaveOpen is true so the MemoryStream can still be read. The using block must close
        // first, so the gzip data is fully flushed before ToArray.
        using (var gzip = new GZipStream(zippedBody, CompressionMode.Compress, true))
            gzip.Write(Encoding.UTF8.GetBytes(body));
        var content = new ByteArrayContent(zippedBody.ToArray());
        // The Content-Encoding header is what tells the server to decompress the body before
        // reading the JSON.
        content.Headers.ContentEncoding.Add("gzip");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/SaveMonitoringInfo", content)).StatusCode);

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/GetAllInfo?login=root&pass=wrong")).StatusCode);
        var all = JObject.Parse(await client.GetStringAsync("/api/GetAllInfo?" + TestApp.Auth));
        // Three servers are expected: plain, down and zipped. The refused push adds nothing.
        Assert.Equal(3, all["Servers"].Count());

        // The filter keeps only server zipped, and within it only camera2.
        var filtered = await client.PostJsonAsync("/api/GetFilteredInfo?" + TestApp.Auth, new { AvailableServers = new[] { zipped }, AvailableChannels = new[] { camera2 } });
        Assert.Equal(HttpStatusCode.OK, filtered.StatusCode);
        var servers = JObject.Parse(await filtered.Content.ReadAsStringAsync())["Servers"];
        Assert.Equal(zipped, (Guid)servers.Single()["ServerId"]);
        Assert.Equal(camera2, (Guid)servers.Single()["ServerInfo"]["Cameras"].Single()["Id"]);

        // The data is read again to check that filtering trimmed only the response: each server
        // except down still holds both cameras.
        all = JObject.Parse(await client.GetStringAsync("/api/GetAllInfo?" + TestApp.Auth));
        Assert.All(all["Servers"].Where(server => (Guid)server["ServerId"] != down), server => Assert.Equal(2, server["ServerInfo"]["Cameras"].Count()));
    }

    [Fact]
    public async Task EmailSettings_RoundTripForEveryTypeAndAfterRestart()
    {
        using (var host = TestApp.Start())
        {
            var client = host.GetTestClient();
            // The older settings endpoint takes the settings as JSON in the query string and uses
            // the Adress spellings of its field names.
            var settings = new EmailSettings { SmtpAuthorizationType = SmtpAuthorizationType.Other, AdressFrom = "from@example.org", AdressTo = "to@example.org", SmtpServerAdress = "127.0.0.1", SmtpServerPort = 2526, LanguageLocale = "ru", SendCameraType = true };
            var set = await client.GetAsync("/api/SetEmailSettings?jsonData=" + Uri.EscapeDataString(JsonConvert.SerializeObject(settings)) + "&" + TestApp.Auth);
            Assert.Equal(HttpStatusCode.OK, set.StatusCode);
            var stored = JObject.Parse(await client.GetStringAsync("/api/GetEmailSettings?" + TestApp.Auth));
            Assert.Equal("from@example.org", (string)stored["AdressFrom"]);
            Assert.Equal(2526, (int)stored["SmtpServerPort"]);
            Assert.True((bool)stored["SendCameraType"]);

            // One DTO is built for each authorization type, each with different fields filled in.
            var dtos = new[]
            {
                new EmailSettingsDto { SmtpAuthorizationType = SmtpAuthorizationType.Google, OauthAddress = "g@example.org", OauthRefreshToken = "g-token", MailLocale = "en", SendServerErrors = true },
                new EmailSettingsDto { SmtpAuthorizationType = SmtpAuthorizationType.Yandex, OauthAddress = "y@example.org", OauthRefreshToken = "y-token", MailLocale = "ru", SendOtherErrors = true },
                new EmailSettingsDto { SmtpAuthorizationType = SmtpAuthorizationType.Other, AddressFrom = "o@example.org", AddressTo = "a@example.org", SmtpServerAddress = "127.0.0.1", SmtpServerPort = 2526, SmtpUserName = "user", SmtpServerPass = "pass", MailLocale = "en", SendCameraErrors = true }
            };
            foreach (var dto in dtos)
            {
                Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/emailsettings?" + TestApp.Auth, dto)).StatusCode);
                var read = await client.GetFromJsonAsync<EmailSettingsDto>("/api/emailsettings?" + TestApp.Auth);
                // Comparing serialized forms checks every property at once, so a field lost in the
                // round trip shows up as a mismatch.
                Assert.Equal(JsonSerializer.Serialize(dto), JsonSerializer.Serialize(read));
            }

            // A Yandex setting with no OAuth address is rejected with a plain-text message.
            var noAddress = await client.PostAsJsonAsync("/api/emailsettings?" + TestApp.Auth, new EmailSettingsDto { SmtpAuthorizationType = SmtpAuthorizationType.Yandex });
            Assert.Equal(HttpStatusCode.BadRequest, noAddress.StatusCode);
            Assert.Equal("Address must be specified", await noAddress.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/emailsettings?login=root&pass=wrong")).StatusCode);
        }

        using (var host = TestApp.Start())
        {
            // The Other DTO was posted last, so it is the one a fresh host must read back from
            // disk.
            var stored = JObject.Parse(await host.GetTestClient().GetStringAsync("/api/emailsettings?" + TestApp.Auth));
            Assert.Equal("o@example.org", (string)stored["AddressFrom"]);
            Assert.Equal("user", (string)stored["SmtpUserName"]);
        }
    }
}
