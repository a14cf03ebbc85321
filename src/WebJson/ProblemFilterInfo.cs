using System;
using System.Collections.Generic;

namespace MiroNex.WebJson;

/// <summary>
/// Filter of api/GetWithFilter; an empty server list or a null time leaves that side open.
/// </summary>
[Serializable]
public class ProblemFilterInfo
{
    public string LanguageLocale { get; set; }
    public List<Guid> ServerIds { get; set; }
    public DateTime? StartTimeUtc { get; set; }
    public DateTime? EndTimeUtc { get; set; }
}
