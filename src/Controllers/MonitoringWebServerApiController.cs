/*
 * Maps HTTP routes under api onto the monitoring web API service: monitoring data upload and
 * retrieval, server structure, detaching a server, language, email settings and credentials. Most
 * actions first pass a login and password to CheckAuthInfo with a permission name and return 401
 * when it fails, while ChangeLanguage and GetLanguage check nothing. Credentials arrive inside a
 * JSON envelope for DetachServer, SaveMonitoringInfo and SaveMonitoringServers, as form fields for
 * SetAuth and as query parameters elsewhere. Every action logs any exception through ErrorLogger
 * and rethrows it, leaving the response to the framework's error handling.
 */
using Microsoft.AspNetCore.Mvc;
using MiroNex.Settings;
using System.IO.Compression;
using MiroNex.WebJson;
using Newtonsoft.Json;
using System;
using static MiroNex.MonitoringLogger;


namespace MiroNex.Controllers
{
    [Route("api")]
    [ApiController]
    public class MonitoringWebServerApiController : ControllerBase
    {
        private readonly IMonitoringWebApiService _monitoringWebApiService;

        public MonitoringWebServerApiController(IMonitoringWebApiService monitoringWebApiService)
        {
            this._monitoringWebApiService = monitoringWebApiService;
        }

        /// <summary>
        /// The id is parsed before the credential check, so a malformed Data string throws
        /// FormatException, which is logged and rethrown, rather than yielding 401.
        /// </summary>
        [HttpPost]
        [Route("DetachServer")]
        public async Task<IActionResult> DetachServer([FromBody]SerializedDataWithAuth<string> request)
        {
            try
            {
                var login = request.Login;
                var pass = request.Password;
                var serverId = Guid.Parse(request.Data);

                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "DetachServer"))
                    return this.Unauthorized();

                // Reached only after the id parses and the credentials pass.
                this._monitoringWebApiService.DetachServer(serverId);
                return this.Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Needs no credentials; the value goes to the service unchanged.
        /// </summary>
        [Route("ChangeLanguage")]
        [HttpGet]
        public async Task<IActionResult> ChangeLanguage(string newLanguage)
        {
            try
            {
                _monitoringWebApiService.ChangeLanguage(newLanguage);
                return Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Also unauthenticated: returns whatever language the service holds.
        /// </summary>
        [HttpGet]
        [Route("GetLanguage")]
        public async Task<IActionResult> GetLanguage()
        {
            try
            {
                var language = _monitoringWebApiService.GetLanguage();
                return Ok(language);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the raw body itself because the payload may be gzip-compressed and carries its own
        /// credentials, so it has to be decompressed and parsed before authorization can be
        /// checked.
        /// </summary>
        [Route("SaveMonitoringInfo")]
        [HttpPost]
        public async Task<IActionResult> SaveMonitoringInfo()
        {
            try
            {
                var requestContent = Request.Body;
                var headers = Request.Headers;

                var requestResult = string.Empty;
                // Scans the values of all request headers, not one named header, and matches only
                // a value that is exactly gzip: Content-Encoding: gzip matches, while a value of
                // gzip, deflate does not.
                if (headers.Values.Contains("gzip"))
                {
                    // The using blocks dispose the readers, which also disposes the request body
                    // stream they wrap.
                    using (var gzipStream = new GZipStream(requestContent, CompressionMode.Decompress))
                    {
                        using (var streamReader = new StreamReader(gzipStream))
                        {
                            requestResult = await streamReader.ReadToEndAsync();
                        }
                    }
                }
                else
                {
                    using (var streamReader = new StreamReader(requestContent))
                    {
                        requestResult = await streamReader.ReadToEndAsync();
                    }
                }

                // Newtonsoft parses the envelope, and its Data part becomes the WorkstationInfo
                // saved below; in the gzip branch this is the decompressed text.
                var data = JsonConvert.DeserializeObject<SerializedDataWithAuth<WorkstationInfo>>(requestResult);

                var login = data.Login;
                var pass = data.Password;
                var monitoringInfo = data.Data;

                if (!_monitoringWebApiService.CheckAuthInfo(login, pass, "SaveMonitoringInfo"))
                    return Unauthorized();

                _monitoringWebApiService.SaveMonitoringInfo(monitoringInfo);
                return Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Credentials travel as query parameters; returns the whole snapshot with no filtering.
        /// </summary>
        [HttpGet]
        [Route("GetAllInfo")]
        public async Task<IActionResult> GetAllInfo(string login, string pass)
        {
            try
            {
                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "GetAllInfo"))
                    return this.Unauthorized();
                var allMonitoringInfo = this._monitoringWebApiService.GetAllInfo();
                return Ok(allMonitoringInfo);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Binds the envelope from JSON, so the credentials and the server structure travel
        /// together in the body.
        /// </summary>
        [Route("SaveMonitoringServers")]
        [HttpPost]
        public async Task<IActionResult> SaveMonitoringServers([FromBody] SerializedDataWithAuth<MonitoringStructureInfo> request)
        {
            try
            {
                var login = request.Login;
                var pass = request.Password;
                var monitoringStructureInfo = request.Data;

                if (!_monitoringWebApiService.CheckAuthInfo(login, pass, "SaveMonitoringServers"))
                    return Unauthorized();

                this._monitoringWebApiService.SaveMonitoringServers(monitoringStructureInfo);
                return this.Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the stored settings object unchanged, unlike the emailsettings route, which
        /// projects it into a DTO.
        /// </summary>
        [Route("GetEmailSettings")]
        [HttpGet]
        public async Task<IActionResult> GetEmailSettings(string login, string pass)
        {
            try
            {
                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "GetEmailSettings"))
                    return this.Unauthorized();
                var emailSettings = this._monitoringWebApiService.GetEmailSettings();
                return this.Ok(emailSettings);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Lets a client verify credentials alone: 200 on success and 401 otherwise, with no body.
        /// </summary>
        [HttpGet]
        [Route("CheckAuthInfo")]
        public async Task<IActionResult> CheckAuthInfo(string login, string pass)
        {
            try
            {
                if (!_monitoringWebApiService.CheckAuthInfo(login, pass, "CheckAuthInfo"))
                    return Unauthorized();
                return Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Settings arrive as a JSON string in a GET query parameter and are parsed only after
        /// authorization passes, so bad JSON from an unauthorized caller still gets 401.
        /// </summary>
        [Route("SetEmailSettings")]
        [HttpGet]
        public async Task<IActionResult> SetEmailSettings(string jsonData, string login, string pass)
        {
            try
            {
                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "SetEmailSettings"))
                    return this.Unauthorized();
                var emailSettings = JsonConvert.DeserializeObject<EmailSettings>(jsonData);
                this._monitoringWebApiService.SetEmailSettings(emailSettings);
                return Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Reading settings here requires the SetEmailSettings permission, the same name the POST
        /// uses. The DTO gets the shared fields plus one group chosen by type: Google or Yandex
        /// fill OauthAddress and OauthRefreshToken from that provider's fields, and Other fills the
        /// SMTP server data and the recipient list.
        /// </summary>
        [Route("emailsettings")]
        [HttpGet]
        public async Task<IActionResult> GetMonitoringEmailSettings(string login, string pass)
        {
            try
            {
                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "SetEmailSettings"))
                    return this.Unauthorized();
                var emailSettings = this._monitoringWebApiService.GetEmailSettings();
                var smtpAuthType = emailSettings.SmtpAuthorizationType;

                // Fields shared by every authorization type; the locale and the three category
                // flags carry different names in the stored settings and the DTO.
                var emailSettingsDto = new EmailSettingsDto()
                {
                    AddressFrom = emailSettings.AdressFrom,
                    MailLocale = emailSettings.LanguageLocale,
                    SendServerErrors = emailSettings.SendServerType,
                    SendCameraErrors = emailSettings.SendCameraType,
                    SendOtherErrors = emailSettings.SendOtherType,
                    SmtpAuthorizationType = smtpAuthType
                };

                switch (smtpAuthType)
                {
                    case SmtpAuthorizationType.Google:
                        emailSettingsDto.OauthAddress = emailSettings.GoogleAddress;
                        emailSettingsDto.OauthRefreshToken = emailSettings.GoogleRefreshToken;
                        break;
                    case SmtpAuthorizationType.Yandex:
                        emailSettingsDto.OauthAddress = emailSettings.YandexAddress;
                        emailSettingsDto.OauthRefreshToken = emailSettings.YandexRefreshToken;
                        break;
                    case SmtpAuthorizationType.Other:
                        emailSettingsDto.SmtpServerAddress = emailSettings.SmtpServerAdress;
                        emailSettingsDto.SmtpServerPass = emailSettings.SmtpServerPass;
                        emailSettingsDto.SmtpServerPort = emailSettings.SmtpServerPort;
                        emailSettingsDto.AddressTo = emailSettings.AdressTo;
                        emailSettingsDto.SmtpUserName = emailSettings.SmtpUserName;
                        break;
                    default:
                        // A stored type outside the three known values surfaces as a logged
                        // exception instead of a partial DTO.
                        throw new ArgumentOutOfRangeException($"Unknown SmtpAuthorizationType value: {smtpAuthType}");
                }

                return Ok(emailSettingsDto);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Mirror of the GET: a new EmailSettings is built from the shared DTO fields and the group
        /// for the chosen type, so fields of the other types stay at their defaults in what reaches
        /// SetEmailSettings.
        /// </summary>
        [Route("emailsettings")]
        [HttpPost]
        public async Task<IActionResult> SaveMonitoringEmailSettings([FromBody]EmailSettingsDto emailSettingsDto, string login, string pass)
        {
            try
            {
                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "SetEmailSettings"))
                    return this.Unauthorized();

                var smtpAuthType = emailSettingsDto.SmtpAuthorizationType;

                // Shared fields copied back, reversing the renaming done by the GET.
                var emailSettings = new EmailSettings()
                {
                    AdressFrom = emailSettingsDto.AddressFrom,
                    LanguageLocale = emailSettingsDto.MailLocale,
                    SendServerType = emailSettingsDto.SendServerErrors,
                    SendCameraType = emailSettingsDto.SendCameraErrors,
                    SendOtherType = emailSettingsDto.SendOtherErrors,
                    SmtpAuthorizationType = smtpAuthType
                };

                // Set in every branch that does not throw, giving one validity flag for whichever
                // sender address the type uses.
                bool isAddressFromIsEmpty;
                switch (smtpAuthType)
                {
                    case SmtpAuthorizationType.Google:
                        emailSettings.GoogleAddress = emailSettingsDto.OauthAddress;
                        emailSettings.GoogleRefreshToken = emailSettingsDto.OauthRefreshToken;
                        isAddressFromIsEmpty = string.IsNullOrEmpty(emailSettings.GoogleAddress);
                        break;
                    case SmtpAuthorizationType.Yandex:
                        emailSettings.YandexAddress = emailSettingsDto.OauthAddress;
                        emailSettings.YandexRefreshToken = emailSettingsDto.OauthRefreshToken;
                        isAddressFromIsEmpty = string.IsNullOrEmpty(emailSettings.YandexAddress);
                        break;
                    case SmtpAuthorizationType.Other:
                        emailSettings.SmtpServerAdress = emailSettingsDto.SmtpServerAddress;
                        emailSettings.SmtpServerPass = emailSettingsDto.SmtpServerPass;
                        emailSettings.SmtpServerPort = emailSettingsDto.SmtpServerPort;
                        emailSettings.AdressTo = emailSettingsDto.AddressTo;
                        emailSettings.SmtpUserName = emailSettingsDto.SmtpUserName;
                        // Other validates AdressFrom, which is copied for every type, while the
                        // OAuth branches validate their own addresses.
                        isAddressFromIsEmpty = string.IsNullOrEmpty(emailSettings.AdressFrom);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException($"Unknown SmtpAuthorizationType value: {smtpAuthType}");
                }

                // Rejects with 400 before saving; for example, a Google payload with an empty
                // OauthAddress never reaches the service.
                if (isAddressFromIsEmpty)
                    return this.BadRequest("Address must be specified");

                // Only a payload that passes the address check gets here.
                this._monitoringWebApiService.SetEmailSettings(emailSettings);
                return this.Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Old and new credentials come as form fields; the current pair must pass the SetAuth
        /// check before the new pair is stored.
        /// </summary>
        [Route("SetAuth")]
        [HttpPost]
        public async Task<IActionResult> SetAuth([FromForm] string login, [FromForm] string pass, [FromForm] string newLogin, [FromForm] string newPass)
        {
            try
            {
                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "SetAuth"))
                    return this.Unauthorized();
                this._monitoringWebApiService.SetAuth(newLogin, newPass);
                return Ok();
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// The filter JSON is handed to the service unparsed, and it is the only asynchronous
        /// service call in this controller.
        /// </summary>
        [HttpGet]
        [Route("GetWithFilter")]
        public async Task<IActionResult> GetWithFilter(string jsonData, string login, string pass)
        {
            try
            {
                if (!this._monitoringWebApiService.CheckAuthInfo(login, pass, "GetWithFilter"))
                    return this.Unauthorized();

                var browserProblems = await _monitoringWebApiService.GetWithFilterBrowserProblemsAsync(jsonData);
                return Ok(browserProblems);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                throw;
            }
        }
    }
}
