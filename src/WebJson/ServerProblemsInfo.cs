using System;

namespace MiroNex.WebJson;

/// <summary>
/// Flags for the server's problem areas.
/// </summary>
[Serializable]
public class ServerProblemsInfo
{
    public bool LicenseProblem { get; set; }
    public bool NoConfigSynchronization { get; set; }

    /// <summary>
    /// Перегрузка подсистем (истекли сроки конвертации, нет места на диске, ошибка архива)
    /// </summary>
    public bool SubSystemsOverload { get; set; }

    public bool ReservedModeActivated { get; set; }

    /// <summary>
    /// May be null, and its own fields are nullable.
    /// </summary>
    public ArchiveErrors ArchiveErrors { get; set; }
}
