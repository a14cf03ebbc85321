/*
 * Emails a detected problem when the current email settings allow it. SendNotificationAsync reads
 * the settings and drops the problem if the sender address for the chosen authorization type is
 * empty or its category flag is off. Otherwise it maps the settings into the email service's own
 * settings type, builds a localized subject and body, and passes them to the EmailSender this
 * instance creates. The locale is read from the provider again while the subject and body are
 * built.
 */
using MiroNex.ProblemsDetector;
using MiroNex.Settings;
using EmailSessionNamespace;
using EmailSettings = MiroNex.Settings.EmailSettings;
using ServiceEmailSettings = EmailSessionNamespace.EmailSettings;

namespace MiroNex.Common
{
    public class EmailNotificationSender : INotificationSender
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IMonitoringStructureProvider _monitoringStructureProvider;

        /// <summary>
        /// Problem ids treated as server problems; ShouldSendNotification gates them with
        /// SendServerType.
        /// </summary>
        private readonly List<Guid> _serverTypes = new()
        {
            ProblemIdentifiers.ComputerNotResponsingId, ProblemIdentifiers.ServerNotResponsingId
        };

        /// <summary>
        /// Camera problem ids: SendCameraType gates them, and GetEmailSubject gives all three the
        /// subject stored under MainVideoErrorId.
        /// </summary>
        private readonly List<Guid> _camerasTypes = new()
        {
            ProblemIdentifiers.MainVideoErrorId, ProblemIdentifiers.AltVideoErrorId, ProblemIdentifiers.SoundErrorId
        };

        private readonly IEmailSender<ServiceEmailSettings> _emailSender = new EmailSender();

        public EmailNotificationSender(ISettingsProvider settingsProvider, IMonitoringStructureProvider monitoringStructureProvider)
        {
            _settingsProvider = settingsProvider;
            _monitoringStructureProvider = monitoringStructureProvider;
        }

        public async Task SendNotificationAsync(Problem problem)
        {
            var settings = _settingsProvider.GetEmailSettings();

            if (!ShouldSendNotification(problem, settings))
                return;

            var serviceEmailSettings = ConvertEmailSettings(settings);
            var messageTitle = GetEmailSubject(problem);
            var message = GetEmailMessageBody(problem);
            await _emailSender.SendEmailAsync(messageTitle, message, serviceEmailSettings);
        }
        
        /// <summary>
        /// Address checks run first, so an empty sender or server address blocks every category.
        /// Then the category decides: ServerNotResponsingId with SendServerType false returns false
        /// even if SendOtherType is true, and ids in neither list use SendOtherType.
        /// </summary>
        private bool ShouldSendNotification(Problem notification, EmailSettings settings)
        {   
            if (settings.SmtpAuthorizationType == SmtpAuthorizationType.Other && string.IsNullOrEmpty(settings.SmtpServerAdress))
                return false;
            
            if (settings.SmtpAuthorizationType == SmtpAuthorizationType.Google && string.IsNullOrEmpty(settings.GoogleAddress))
                return false;
            
            if (settings.SmtpAuthorizationType == SmtpAuthorizationType.Yandex && string.IsNullOrEmpty(settings.YandexAddress))
                return false;
            
            if (_serverTypes.Contains(notification.ProblemId))
                return settings.SendServerType;

            if (_camerasTypes.Contains(notification.ProblemId))
                return settings.SendCameraType;

            return settings.SendOtherType;
        }

        /// <summary>
        /// Copies the recipients and the type, then only the selected type's fields: OAuth types
        /// get an address and a refresh token, and Other gets the server, port, user name and
        /// password. Any other type throws, and SendNotificationAsync does not catch it.
        /// </summary>
        private ServiceEmailSettings ConvertEmailSettings(EmailSettings settings)
        {
            var res = new ServiceEmailSettings
            {
                AddressTo = SplitAddresses(settings.AdressTo),
                SmtpAuthorizationType = settings.SmtpAuthorizationType
            };

            switch (settings.SmtpAuthorizationType)
            {
                case SmtpAuthorizationType.Google:
                    res.AddressFrom = settings.GoogleAddress;
                    res.RefreshToken = settings.GoogleRefreshToken;
                    break;
                case SmtpAuthorizationType.Yandex:
                    res.AddressFrom = settings.YandexAddress;
                    res.RefreshToken = settings.YandexRefreshToken;
                    break;
                case SmtpAuthorizationType.Other:
                    res.AddressFrom = settings.AdressFrom;
                    res.SmtpServerAddress = settings.SmtpServerAdress;
                    res.SmtpServerPass = settings.SmtpServerPass;
                    res.SmtpServerPort = settings.SmtpServerPort;
                    res.SmtpUserName = settings.SmtpUserName;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            return res;
        }

        /// <summary>
        /// The body has two lines. The server's name and IP are wrapped in a Problem with the
        /// Guid.Empty id so they go through the same localization as descriptions; the problem's
        /// own localized description follows.
        /// </summary>
        private string GetEmailMessageBody(Problem notification)
        {
            var serverName = _monitoringStructureProvider.GetServerNameById(notification.ServerId);
            var serverIp = _monitoringStructureProvider.GetServerIpById(notification.ServerId);
            var serverNameProblem = new Problem(Guid.Empty, [serverName, serverIp]);
            var serverNameTranslated = serverNameProblem.GetLocalizedDescription(_settingsProvider.GetEmailSettings().LanguageLocale);
            var problemDescription = notification.GetLocalizedDescription(_settingsProvider.GetEmailSettings().LanguageLocale);
            return serverNameTranslated + "\n" + problemDescription;
        }
        
        /// <summary>
        /// A locale missing from TranslatedSubjectsDictionary falls back to the en table, and the
        /// en entry itself is looked up without a check.
        /// </summary>
        private string GetEmailSubject(Problem notification)
        {
            var currentLocale = _settingsProvider.GetEmailSettings().LanguageLocale;
            
            if(!ProblemsLocalization.TranslatedSubjectsDictionary.TryGetValue(currentLocale, out var subjectDictionary))
                subjectDictionary = ProblemsLocalization.TranslatedSubjectsDictionary["en"];

            var problemId = notification.ProblemId;

            if (_camerasTypes.Contains(problemId))
                problemId = ProblemIdentifiers.MainVideoErrorId;

            return subjectDictionary[problemId];
        }
        
        /// <summary>
        /// Accepts commas, semicolons and either line ending as separators; \r\n comes before \n so
        /// a Windows line break counts as one separator. Empty entries are removed before trimming,
        /// so "a, ,b" yields a, an empty string and b. A null input throws.
        /// </summary>
        private string[] SplitAddresses(string addresses)
        {
            var res = addresses.Split(new[] { ",", ";", "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            for(var i = 0; i < res.Length; i++)
                res[i] = res[i].Trim();
            return res;
        }
    }
}
