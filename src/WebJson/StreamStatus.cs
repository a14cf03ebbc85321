/*
 * Enabled flag and video rate of one stream, fixed by the constructor that Newtonsoft uses when
 * reading.
 */
using System;

using Newtonsoft.Json;

namespace MiroNex.WebJson;

[Serializable]
public class StreamStatus
{
    [JsonConstructor]
    public StreamStatus(bool isEnabled, double videoMbps)
    {
        IsEnabled = isEnabled;
        VideoMbps = videoMbps;
    }
    
    /// <summary>
    /// Include writes false and 0 even under settings that drop default values, so both keys always
    /// appear in the output.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsEnabled { get; }
    
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public double VideoMbps { get; }
}
