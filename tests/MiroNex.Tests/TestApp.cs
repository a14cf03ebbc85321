/*
 * Shared helpers for the tests: starting the app with Autofac on an in-memory test server,
 * building request bodies for the API, and polling until a condition holds. Pushes and structure
 * saves carry the login and password inside the JSON body, while the problem query carries them in
 * the URL.
 */
using System.Text;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MiroNex.Tests;

/// <summary>
/// Starts the program the way Program joins it, on a test server; the files it keeps beside the
/// assembly are shared, so tests run one at a time and use their own server ids.
/// </summary>
public static class TestApp
{
    public const string Login = "root";
    /// <summary>
    /// Sent exactly as written. The app accepts it once ClearFiles has removed the auth file, which
    /// the test classes that start the app do first.
    /// </summary>
    public const string Pass = "da39a3ee5e6b4b0d3255bfef95601890afd80709";
    public const string Auth = "login=" + Login + "&pass=" + Pass;

    static TestApp()
    {
        // Before the detector's types are first used, so no test waits a minute.
        MonitoringGlobals.MaxAgentPushPeriodMs = 1000;
    }

    /// <summary>
    /// File.Delete does nothing for a file that is absent, so this also works on a first run.
    /// </summary>
    public static void ClearFiles()
    {
        File.Delete(MonitoringGlobals.SettingsFile);
        File.Delete(MonitoringGlobals.AuthFile);
    }

    /// <summary>
    /// The host is already started when it is returned, and the caller disposes it. Requests reach
    /// it only through host.GetTestClient(), not through a network port.
    /// </summary>
    public static IHost Start()
    {
        return Host.CreateDefaultBuilder()
            .UseServiceProviderFactory(new AutofacServiceProviderFactory())
            .ConfigureWebHostDefaults(web => web.UseTestServer().UseStartup<Startup>())
            .Start();
    }

    public static Task<HttpResponseMessage> PostJsonAsync(this HttpClient client, string url, object body)
    {
        return client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
    }

    /// <summary>
    /// The body shape used for authenticated posts: Login, Password and the payload under Data.
    /// </summary>
    public static object WithAuth(object data) => new { Login, Password = Pass, Data = data };

    public static object Server(Guid serverId, string name, params Guid[] cameraIds) => new
    {
        ServerName = name,
        ServerIp = "127.0.0.5",
        ServerId = serverId,
        CameraInfos = cameraIds.Select((id, i) => new { CameraName = "cam" + i, CameraIp = "127.0.0.6", CameraId = id })
    };

    public static Task<HttpResponseMessage> SaveServersAsync(this HttpClient client, params object[] servers)
    {
        return client.PostJsonAsync("/api/SaveMonitoringServers", WithAuth(new { SystemId = Guid.NewGuid(), Servers = servers }));
    }

    /// <summary>
    /// The server state goes under ServerInfo. The pass parameter lets a call send a different
    /// password.
    /// </summary>
    public static Task<HttpResponseMessage> PushAsync(this HttpClient client, Guid serverId, object serverInfo, string pass = Pass)
    {
        var info = new { ServerId = serverId, ServerName = "srv", ServerUrl = "http://127.0.0.5", ComputerInfo = new { Cpu = 5 }, ServerInfo = serverInfo, Cameras = new object[0] };
        return client.PostJsonAsync("/api/SaveMonitoringInfo", new { Login, Password = pass, Data = info });
    }

    public static async Task<JArray> GetProblemsAsync(this HttpClient client, object filter, string auth = Auth)
    {
        // The filter is serialized and escaped into the jsonData query value.
        // EnsureSuccessStatusCode throws on 401, so a test that expects a refusal calls GetAsync
        // directly.
        var query = "/api/GetWithFilter?jsonData=" + Uri.EscapeDataString(JsonConvert.SerializeObject(filter)) + "&" + auth;
        var response = await client.GetAsync(query);
        response.EnsureSuccessStatusCode();
        return JArray.Parse(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Always English, kept in the order the API returns, which is newest first.
    /// </summary>
    public static async Task<List<string>> GetMessagesAsync(this HttpClient client, Guid serverId)
    {
        var problems = await client.GetProblemsAsync(new { LanguageLocale = "en", ServerIds = new[] { serverId } });
        return problems.Select(problem => (string)problem["LocalizedMessage"]).ToList();
    }

    /// <summary>
    /// Polls every 200 ms and fails through Assert once timeoutMs has passed. The condition is
    /// checked first, so a condition that is already true returns at once; with the default of 20
    /// s, a condition that never holds is checked about 100 times.
    /// </summary>
    public static async Task WaitForAsync(Func<Task<bool>> condition, int timeoutMs = 20000)
    {
        var start = DateTime.UtcNow;
        while (!await condition())
        {
            Assert.True((DateTime.UtcNow - start).TotalMilliseconds < timeoutMs, "timed out");
            await Task.Delay(200);
        }
    }
}
