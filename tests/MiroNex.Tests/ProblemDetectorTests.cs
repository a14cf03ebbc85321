/*
 * Drives the problem detector and the journal through the web API on a test server. The first test
 * pushes two servers' state in the background while a third server falls silent. It checks that
 * each fault is stored once while it lasts and once more after it clears. The second test stores
 * problems directly through the provider and checks the API's server and time filters, its
 * newest-first order and its localization. The third test checks that a server that never reported
 * raises nothing when the local time zone is not UTC.
 */
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using MiroNex.Common;
using MiroNex.ProblemsDetector;

namespace MiroNex.Tests;

public class ProblemDetectorTests
{
    /// <summary>
    /// Id of the computer-not-responding problem; the journal test uses it to store problems by
    /// hand.
    /// </summary>
    private static readonly Guid ComputerNotResponsingId = Guid.Parse("39D9DBD2-C1D6-4AEF-A792-AA786BAD3A5D");

    public ProblemDetectorTests()
    {
        TestApp.ClearFiles();
    }

    /// <summary>
    /// Camera i gets statuses[i], so statuses needs at least as many entries as cameraIds. A single
    /// flag sets all five archive faults at once.
    /// </summary>
    private static object ServerInfo(Guid[] cameraIds, string[] statuses, bool archiveErrors) => new
    {
        Cameras = cameraIds.Select((id, i) => new { Id = id, Name = "cam" + i, Status = statuses[i], StreamsStatuses = (object)null }),
        Problems = new { ArchiveErrors = new { ErrorDb = archiveErrors, ErrorFrameSaving = archiveErrors, ErrorAllDrives = archiveErrors, ErrorFramesShrinked = archiveErrors, BadSmartStatus = archiveErrors } }
    };

    [Fact]
    public async Task Detection_RaisesEachFaultOnceAndReleasesIt()
    {
        using var host = TestApp.Start();
        var client = host.GetTestClient();
        Guid silent = Guid.NewGuid(), noServer = Guid.NewGuid(), faulty = Guid.NewGuid();
        var cameras = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
        await client.SaveServersAsync(TestApp.Server(silent, "silent"), TestApp.Server(noServer, "noServer"), TestApp.Server(faulty, "faulty", cameras));

        var statuses = new[] { "Error", "ErrorAlt", "ErrorSound" };
        using var stop = new CancellationTokenSource();
        // The lambda reads the statuses variable on each round, so reassigning it below changes
        // what the next push reports.
        var pushing = Task.Run(async () =>
        {
            while (!stop.IsCancellationRequested)
            {
                await client.PushAsync(noServer, null);
                await client.PushAsync(faulty, ServerInfo(cameras, statuses, true));
                await Task.Delay(200);
            }
        });

        // After one push the silent server goes quiet. Once MaxAgentPushPeriodMs (1000 ms here)
        // passes, it gets a not-responding problem. A second push clears that fault, and the
        // silence that follows raises a second problem.
        await client.PushAsync(silent, ServerInfo(new Guid[0], new string[0], false));
        await TestApp.WaitForAsync(async () => (await client.GetMessagesAsync(silent)).Count == 1);
        await client.PushAsync(silent, ServerInfo(new Guid[0], new string[0], false));
        await TestApp.WaitForAsync(async () => (await client.GetMessagesAsync(silent)).Count == 2);

        // 8 is 3 camera faults plus 5 archive faults.
        await TestApp.WaitForAsync(async () => (await client.GetMessagesAsync(faulty)).Count == 8);
        // Ok releases the camera fault, a new error raises it again.
        statuses = new[] { "Ok", "ErrorAlt", "ErrorSound" };
        await Task.Delay(1500);
        statuses = new[] { "Error", "ErrorAlt", "ErrorSound" };
        await TestApp.WaitForAsync(async () => (await client.GetMessagesAsync(faulty)).Count == 9);
        // Another 2.5 s of pushing the same faults must add nothing, since every fault is still
        // open.
        await Task.Delay(2500);
        stop.Cancel();
        await pushing;

        Assert.Equal(new[] { "Computer silent (127.0.0.5) is not responding\t", "Computer silent (127.0.0.5) is not responding\t" }, await client.GetMessagesAsync(silent));
        // noServer keeps pushing with no server info, so it gets only the video-server problem,
        // once, and never the computer problem.
        Assert.Equal(new[] { "Video server on noServer (127.0.0.5) is not responding\t" }, await client.GetMessagesAsync(noServer));
        var faults = await client.GetMessagesAsync(faulty);
        Assert.Equal(9, faults.Count);
        Assert.Equal(2, faults.Count(message => message == "Camera cam0 (127.0.0.6) on server faulty: no main video\t"));
        Assert.Contains("Camera cam1 (127.0.0.6) on server faulty: no alternative video\t", faults);
        Assert.Contains("Camera cam2 (127.0.0.6) on server faulty: no sound\t", faults);
        // The five archive flags give five server messages.
        Assert.Equal(5, faults.Count(message => message.StartsWith("Server faulty: ")));

        // Reads the journal through the context from dependency injection, to confirm that the
        // API's nine messages are nine stored rows.
        using var scope = host.Services.CreateScope();
        Assert.Equal(9, scope.ServiceProvider.GetRequiredService<ProblemsDbContext>().Problems.Count(problem => problem.ServerId == faulty));
    }

    [Fact]
    public async Task Journal_FiltersByServerAndTimeNewestFirstInLocale()
    {
        using var host = TestApp.Start();
        var client = host.GetTestClient();
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();
        await client.SaveServersAsync(TestApp.Server(first, "first"), TestApp.Server(second, "second"));
        var provider = host.Services.GetRequiredService<IProblemsProvider>();
        var start = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        for (var hour = 0; hour < 3; hour++)
            await provider.SaveProblemAsync(new Problem(ComputerNotResponsingId, new object[] { "first", "h" + hour }, first, start.AddHours(hour), Guid.NewGuid(), Guid.Empty));
        await provider.SaveProblemAsync(new Problem(ComputerNotResponsingId, new object[] { "second", "127.0.0.5" }, second, start, Guid.NewGuid(), Guid.Empty));

        var ru = await client.GetProblemsAsync(new { LanguageLocale = "ru", ServerIds = new[] { first } });
        // The third word of each message is "(hN)". Getting h2, h1, h0 shows that the results come
        // newest first.
        Assert.Equal(new[] { "h2", "h1", "h0" }, ru.Select(problem => ((string)problem["LocalizedMessage"]).Split(' ')[2].Trim('(', ')')));
        Assert.Equal("Компьютер first (h0) не отвечает\t", (string)ru.Last()["LocalizedMessage"]);
        Assert.Equal("first", (string)ru.Last()["ServerNameAndAddress"]);
        // LocalTime is the UTC time turned into local time, formatted dd.MM.yyyy HH:mm:ss.
        Assert.Equal(start.ToLocalTime().ToString("dd.MM.yyyy HH:mm:ss"), (string)ru.Last()["LocalTime"]);

        // An unknown locale falls back to the English text.
        var unknownLocale = await client.GetProblemsAsync(new { LanguageLocale = "de", ServerIds = new[] { second } });
        Assert.Equal("Computer second (127.0.0.5) is not responding\t", (string)unknownLocale.Single()["LocalizedMessage"]);

        // The window from 00:30 to 01:30 holds only the h1 problem.
        var both = await client.GetProblemsAsync(new { LanguageLocale = "en", ServerIds = new[] { first, second }, StartTimeUtc = start.AddMinutes(30), EndTimeUtc = start.AddMinutes(90) });
        Assert.Contains("(h1)", (string)both.Single()["LocalizedMessage"]);
        // The start bound is inclusive: h0 and the second server's problem lie exactly at start,
        // so with h1 and h2 the count is 4.
        var fromStart = await client.GetProblemsAsync(new { LanguageLocale = "en", ServerIds = new[] { first, second }, StartTimeUtc = start });
        Assert.Equal(4, fromStart.Count);

        // A wrong password gets 401 and not an error page.
        var unauthorized = await client.GetAsync("/api/GetWithFilter?jsonData={}&login=root&pass=wrong");
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, unauthorized.StatusCode);

        // Problems without arguments, or with a null argument, compare without throwing.
        Assert.True(new Problem().Equals(new Problem()));
        Assert.False(new Problem().Equals(new Problem(Guid.Empty, new object[0])));
        Assert.True(new Problem(ComputerNotResponsingId, new object[] { null, "h" }).Equals(new Problem(ComputerNotResponsingId, new object[] { null, "h" })));
    }

    [Fact]
    public async Task NeverReportedServer_RaisesNothingOffUtc()
    {
        // TZ is changed only for this test and restored in finally, because the tests share one
        // process. ClearCachedData makes TimeZoneInfo.Local read the zone again.
        var oldZone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("TZ", "Europe/Moscow");
        TimeZoneInfo.ClearCachedData();
        try
        {
            using var host = TestApp.Start();
            var client = host.GetTestClient();
            var server = Guid.NewGuid();
            await client.SaveServersAsync(TestApp.Server(server, "never"));
            // Three seconds is three push periods, so a server that never reported would have been
            // flagged by now if silence were measured from an unset time.
            await Task.Delay(3000);
            Assert.Empty(await client.GetMessagesAsync(server));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", oldZone);
            TimeZoneInfo.ClearCachedData();
        }
    }
}
