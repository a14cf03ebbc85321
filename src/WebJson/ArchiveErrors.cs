/*
 * Archive error flags of one server; each is nullable, so a missing value differs from a reported
 * false, and all are fixed by the constructor.
 */
using System;

namespace MiroNex.WebJson;

[Serializable]
public class ArchiveErrors
{
    public bool? ErrorDb { get; }
    public bool? ErrorFrameSaving { get; }
    public bool? ErrorAllDrives { get; }
    public bool? ErrorFramesShrinked { get; }
    public bool? BadSmartStatus { get; }

    public ArchiveErrors(bool? errorDb, bool? errorFrameSaving, bool? errorAllDrives, bool? errorFramesShrinked, bool? badSmartStatus)
    {
        ErrorDb = errorDb;
        ErrorFrameSaving = errorFrameSaving;
        ErrorAllDrives = errorAllDrives;
        ErrorFramesShrinked = errorFramesShrinked;
        BadSmartStatus = badSmartStatus;
    }

    /// <summary>
    /// Only an explicit true counts, so null and false both mean no error: (null, false, true,
    /// null, null) gives true, and all null gives false.
    /// </summary>
    public bool IsAny => ErrorDb == true || ErrorAllDrives == true || ErrorFrameSaving == true || ErrorFramesShrinked == true || BadSmartStatus == true;
}
