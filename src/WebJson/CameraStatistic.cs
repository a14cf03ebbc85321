/*
 * Per-camera statistics with get-only properties, filled by the constructor.
 */
using System;
using System.Collections.Generic;

using BrirarelSdk.METransport;

using Newtonsoft.Json;

namespace MiroNex.WebJson;

[Serializable]
public class CameraStatistic
{
    /// <summary>
    /// Because every property is get-only, Newtonsoft fills the object through this constructor,
    /// matching JSON keys to parameter names.
    /// </summary>
    [JsonConstructor]
    public CameraStatistic(
        Guid id,
        string name,
        bool altEnabled,
        double receiveVideoMbps,
        double receiveAltVideoMbps,
        double writeVideoMbps,
        string status,
        Dictionary<StreamTypes, StreamStatus> streamsStatuses)
    {
        Id = id;
        Name = name;
        AltEnabled = altEnabled;
        ReceiveVideoMbps = receiveVideoMbps;
        ReceiveAltVideoMbps = receiveAltVideoMbps;
        WriteVideoMbps = writeVideoMbps;
        Status = status;
        StreamsStatuses = streamsStatuses;
    }

    public Guid Id { get; }
    public string Name { get; }

    /// <summary>
    /// The attribute points readers to StreamsStatuses; the constructor still sets these values.
    /// </summary>
    [Obsolete("Используйте StreamsStatuses")]
    public bool AltEnabled { get; }

    [Obsolete("Используйте StreamsStatuses")]
    public double ReceiveVideoMbps { get; }

    [Obsolete("Используйте StreamsStatuses")]
    public double ReceiveAltVideoMbps { get; }

    public double WriteVideoMbps { get; }
    public string Status { get; }

    /// <summary>
    /// AllowNull makes the key required but accepts null: JSON without StreamsStatuses fails to
    /// deserialize, while an explicit null gives a null dictionary.
    /// </summary>
    [JsonProperty(Required = Required.AllowNull)]
    public Dictionary<StreamTypes, StreamStatus> StreamsStatuses { get; }
}
