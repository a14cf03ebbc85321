/*
 * Immutable record of one connected client: its IP, user and client type, each held in a readonly
 * field behind a get-only property.
 */
using System;
using System.ComponentModel;

using BrirarelSdk;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MiroNex.WebJson;

[Serializable]
public class ConnectedClientInfo
{
    private readonly string _ip;
    private readonly string _user;
    /// <summary>
    /// ClientType is serialized under the key clientType as the enum member name; if that key is
    /// absent on read, Populate supplies ClientType.Unknown.
    /// </summary>
    private readonly ClientType _clientType;


    /// <summary>
    /// ip адрес
    /// </summary>
    public string Ip => _ip;

    /// <summary>
    /// {login}@{domain}
    /// </summary>
    public string User => _user;

    /// <summary>
    /// Тип подключения
    /// </summary>
    [JsonProperty("clientType", DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(ClientType.Unknown)]
    [JsonConverter(typeof(StringEnumConverter))]
    public ClientType ClientType => _clientType;

    public ConnectedClientInfo(string ip, string user, ClientType clientType)
    {
        _ip = ip;
        _user = user;
        _clientType = clientType;
    }
}
