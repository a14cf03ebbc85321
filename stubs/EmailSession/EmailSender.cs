// Stand-in that replaces the maker's mail library (not served by any registry): sends through
// MailKit to an SMTP server; the Google and Yandex OAuth sign-in is not rebuilt.
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MiroNex;
using MiroNex.Settings;

namespace EmailSessionNamespace
{
    public class EmailSender : IEmailSender<EmailSettings>
    {
        public async Task SendEmailAsync(string subject, string body, EmailSettings settings)
        {
            if (settings.SmtpAuthorizationType != SmtpAuthorizationType.Other)
            {
                MonitoringLogger.ErrorLogger.Error($"e-mail \"{subject}\" not sent: {settings.SmtpAuthorizationType} needs its OAuth sign-in, which this build does not have");
                return;
            }

            var message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(settings.AddressFrom));
            foreach (var address in settings.AddressTo)
                message.To.Add(MailboxAddress.Parse(address));
            message.Subject = subject;
            message.Body = new TextPart("plain") { Text = body };

            using (var client = new SmtpClient())
            {
                await client.ConnectAsync(settings.SmtpServerAddress, settings.SmtpServerPort, SecureSocketOptions.Auto);
                if (!string.IsNullOrEmpty(settings.SmtpUserName) && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                    await client.AuthenticateAsync(settings.SmtpUserName, settings.SmtpServerPass);
                await client.SendAsync(message);
                await client.DisconnectAsync(true);
            }
        }
    }
}
