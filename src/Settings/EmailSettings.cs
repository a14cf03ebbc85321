/*
 * Holds mail notification settings in two shapes. EmailSettings is the persisted form, with one
 * address and refresh token per OAuth provider. EmailSettingsDto has a single OAuth pair and
 * different names, such as AddressTo for AdressTo, MailLocale for LanguageLocale and
 * SendServerErrors for SendServerType, so one cannot be filled from the other by matching names.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;

using MiroNex.WebJson;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MiroNex.Settings;

[Serializable]
public class EmailSettings
{
    public SmtpAuthorizationType SmtpAuthorizationType { get; set; }

    public string GoogleAddress { get; set; }

    public string GoogleRefreshToken { get; set; }

    public string YandexAddress { get; set; }

    public string YandexRefreshToken { get; set; }

    public string AdressTo { get; set; }
    
    public string AdressFrom { get; set; }

    /// <summary>
    /// Логин smpt сервера
    /// </summary>
    public string SmtpUserName { get; set; }

    public string SmtpServerPass { get; set; }

    public string SmtpServerAdress { get; set; }
    
    public int SmtpServerPort { get; set; }

    /// <summary>
    /// Языки локались
    /// ru
    /// en
    /// </summary>
    public string LanguageLocale { get; set; }

    public bool SendServerType { get; set; }
    public bool SendCameraType { get; set; }
    public bool SendOtherType { get; set; }

    /// <summary>
    /// Leaves every string null, the port at 0 and all flags false; Empty gives the filled defaults
    /// instead.
    /// </summary>
    public EmailSettings()
    { }

    /// <summary>
    /// Parameter order differs from property order: adressFrom comes before adressTo, and the port
    /// sits between the server address and the login, so positional callers must follow this order.
    /// </summary>
    public EmailSettings(string adressFrom, string adressTo, string smtpServerAdress, int smtpServerPort, string smtpUserName, string smtpServerPass, string languageLocale, bool sendServerType, bool sendCameraType, bool sendOtherType, 
        SmtpAuthorizationType smtpAuthorizationType, string googleAddress, string googleRefreshToken, string yandexAddress, string yandexRefreshToken)
    {
        AdressTo = adressTo;
        SmtpServerAdress = smtpServerAdress;
        SmtpUserName = smtpUserName;
        SmtpServerPass = smtpServerPass;
        LanguageLocale = languageLocale;
        SendServerType = sendServerType;
        SendCameraType = sendCameraType;
        SendOtherType = sendOtherType;
        SmtpAuthorizationType = smtpAuthorizationType;
        GoogleAddress = googleAddress;
        GoogleRefreshToken = googleRefreshToken;
        YandexAddress = yandexAddress;
        YandexRefreshToken = yandexRefreshToken;
        SmtpServerPort = smtpServerPort;
        AdressFrom = adressFrom;
    }

    public static EmailSettings Empty
    {
        get
        {
            var displayLanguageLocale = Thread.CurrentThread.CurrentUICulture;
            // Only a UI culture equal to ru-RU gives ru; every other culture, including other
            // Russian ones, gives en.
            var locale = Equals(displayLanguageLocale, new CultureInfo("ru-RU")) ? "ru" : "en";
            // Defaults are SMTP port 25, server problems mailed, camera and other problems not
            // mailed, authorization type Other, and all addresses, login, password and tokens
            // empty.
            return new EmailSettings(string.Empty, string.Empty, string.Empty, 25, string.Empty, string.Empty, locale, true, false, false, SmtpAuthorizationType.Other, 
                string.Empty, string.Empty, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// When a serializer that honors OnDeserialized fills the object, stored settings without an
    /// SMTP login take the sender address as the login; only null is replaced, and an empty string
    /// is kept.
    /// </summary>
    [OnDeserialized]
    private void OnDeserializedMethod(StreamingContext context)
    {
        if (SmtpUserName == null)
            SmtpUserName = AdressFrom;
    }
}

public class EmailSettingsDto
{
    /// <summary>
    /// In Newtonsoft output, the enum is written as its member name rather than a number;
    /// EmailSettings has no such attribute.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public SmtpAuthorizationType SmtpAuthorizationType { get; set; }

    public string OauthAddress { get; set; }
    public string OauthRefreshToken { get; set; }

    public string AddressTo { get; set; }

    public string AddressFrom { get; set; }

    /// <summary>
    /// Логин smpt сервера
    /// </summary>
    public string SmtpUserName { get; set; }

    public string SmtpServerPass { get; set; }

    public string SmtpServerAddress { get; set; }

    public int SmtpServerPort { get; set; }

    /// <summary>
    /// Languages:
    /// ru
    /// en
    /// </summary>
    public string MailLocale { get; set; }

    public bool SendServerErrors { get; set; }
    public bool SendCameraErrors { get; set; }
    public bool SendOtherErrors { get; set; }
}
