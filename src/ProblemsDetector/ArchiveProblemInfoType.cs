/*
 * Kinds of archive fault a server's state can report.
 */
namespace MiroNex.ProblemsDetector
{
    public enum ArchiveProblemInfoType
    {
        ErrorAllDrives,
        ErrorDb,
        ErrorFrameSaving,
        ErrorFramesShrinked,
        BadSmartStatus
    }
}
