/*
 * Checks end to end that a stored problem is mailed. A small SMTP receiver on a free loopback port
 * records each message, the app runs on a test server with e-mail settings pointing at that
 * receiver, and agent pushes raise the problems. The test then switches a problem's type off and
 * checks that nothing is mailed for it. Last it stops the receiver, so that every send fails, and
 * checks that a failed send does not make the same fault be stored again.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.AspNetCore.TestHost;
using MiroNex.Settings;

namespace MiroNex.Tests;

public class NotificationTests
{
    /// <summary>
    /// Removes the settings and auth files, so no e-mail settings or credentials from an earlier
    /// test carry over.
    /// </summary>
    public NotificationTests()
    {
        TestApp.ClearFiles();
    }

    /// <summary>
    /// Takes SMTP sessions on 127.0.0.1 and keeps each message's recipients and data.
    /// </summary>
    private static async Task ReceiveMailsAsync(TcpListener listener, List<(List<string> To, string Data)> mails)
    {
        // Serves one connection at a time. The loop ends only when the listener is stopped and the
        // accept throws; the caller discards this task, so that exception is never observed.
        while (true)
        {
            using var connection = await listener.AcceptTcpClientAsync();
            using var reader = new StreamReader(connection.GetStream());
            using var writer = new StreamWriter(connection.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            await writer.WriteLineAsync("220 test");
            var to = new List<string>();
            string line;
            // Every command gets 250 except QUIT, which gets 221, so the EHLO reply announces no
            // extensions and the sender does not authenticate.
            while ((line = await reader.ReadLineAsync()) != null)
            {
                if (line.StartsWith("RCPT TO:"))
                    to.Add(line);
                if (line == "DATA")
                {
                    await writer.WriteLineAsync("354 go on");
                    var data = new List<string>();
                    // A line holding only "." ends the message data. The lines are joined with \n,
                    // which is why the asserts below look for \n and not \r\n.
                    while ((line = await reader.ReadLineAsync()) != ".")
                        data.Add(line);
                    lock (mails)
                        mails.Add((to, string.Join("\n", data)));
                }
                await writer.WriteLineAsync(line.StartsWith("QUIT") ? "221 bye" : "250 ok");
            }
        }
    }

    [Fact]
    public async Task NewProblem_IsMailedToEachRecipientWhenItsTypeIsOn()
    {
        // Port 0 makes the system pick a free port; the settings below read it back from
        // LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var mails = new List<(List<string> To, string Data)>();
        _ = ReceiveMailsAsync(listener, mails);

        using var host = TestApp.Start();
        var client = host.GetTestClient();
        Guid mailed = Guid.NewGuid(), notMailed = Guid.NewGuid();
        await client.SaveServersAsync(TestApp.Server(mailed, "mailed"));
        var settings = new EmailSettingsDto
        {
            SmtpAuthorizationType = SmtpAuthorizationType.Other, AddressFrom = "monitor@example.org", AddressTo = "one@example.org; two@example.org",
            SmtpServerAddress = "127.0.0.1", SmtpServerPort = ((IPEndPoint)listener.LocalEndpoint).Port, MailLocale = "en", SendServerErrors = true
        };
        await client.PostAsJsonAsync("/api/emailsettings?" + TestApp.Auth, settings);

        await client.PushAsync(mailed, null);
        await TestApp.WaitForAsync(async () => (await client.GetMessagesAsync(mailed)).Count == 1);
        await TestApp.WaitForAsync(() => Task.FromResult(mails.Count == 1));
        Assert.Equal(new[] { "RCPT TO:<one@example.org>", "RCPT TO:<two@example.org>" }, mails[0].To);
        Assert.Contains("Subject: Computer is not responding\n", mails[0].Data);
        Assert.EndsWith("\n\nmailed (127.0.0.5)\nComputer mailed (127.0.0.5) is not responding", mails[0].Data);

        // Only camera and other errors are on now. The not-responding problem of the new server is
        // still stored, and the half-second pause gives a mail time to arrive before the test
        // asserts that none did.
        settings.SendServerErrors = false;
        settings.SendCameraErrors = settings.SendOtherErrors = true;
        await client.PostAsJsonAsync("/api/emailsettings?" + TestApp.Auth, settings);
        await client.SaveServersAsync(TestApp.Server(notMailed, "notMailed"));
        await client.PushAsync(notMailed, null);
        await TestApp.WaitForAsync(async () => (await client.GetMessagesAsync(notMailed)).Count == 1);
        await Task.Delay(500);
        Assert.Single(mails);

        // A send that fails is logged, and the archive fault is still stored once.
        listener.Stop();
        var failing = Guid.NewGuid();
        await client.SaveServersAsync(TestApp.Server(failing, "failing"));
        var archiveError = new { Cameras = new object[0], Problems = new { ArchiveErrors = new { ErrorDb = true } } };
        // The push sits inside the wait, so it is repeated until the archive fault appears in the
        // journal.
        await TestApp.WaitForAsync(async () =>
        {
            await client.PushAsync(failing, archiveError);
            return (await client.GetMessagesAsync(failing)).Count == 1;
        });
        // Ten more pushes of the same fault over about two seconds. While the fault lasts it must
        // not be stored again, even though each send fails.
        for (var i = 0; i < 10; i++)
        {
            await client.PushAsync(failing, archiveError);
            await Task.Delay(200);
        }
        Assert.Single(await client.GetMessagesAsync(failing));
    }
}
