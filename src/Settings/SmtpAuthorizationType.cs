/*
 * How the mail sender signs in: Google, Yandex, or any other SMTP server.
 */
namespace MiroNex.Settings;

public enum SmtpAuthorizationType
{
    Google,
    Yandex,
    Other
}
