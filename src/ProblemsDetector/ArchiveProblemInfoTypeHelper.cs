/*
 * Maps each archive problem type to its flag in an ArchiveErrors block and to its problem
 * identifier, with one switch for each mapping. ArchiveProblemInfo uses the first to decide
 * whether to raise an error and the second for the Problem it saves.
 */
using System;
using System.Collections.Generic;
using MiroNex.WebJson;

namespace MiroNex.ProblemsDetector
{
    
    internal static class ArchiveProblemInfoTypeHelper
    {
        /// <summary>
        /// error must not be null; a null flag, or a type with no case, yields false, so such a
        /// type never raises an error.
        /// </summary>
        public static bool IsTypeErrorInList(ArchiveProblemInfoType type, ArchiveErrors error)
        {
            switch (type)
            {
                case ArchiveProblemInfoType.ErrorAllDrives: return error.ErrorAllDrives.GetValueOrDefault();
                case ArchiveProblemInfoType.ErrorDb: return error.ErrorDb.GetValueOrDefault();
                case ArchiveProblemInfoType.ErrorFrameSaving: return error.ErrorFrameSaving.GetValueOrDefault();
                case ArchiveProblemInfoType.ErrorFramesShrinked: return error.ErrorFramesShrinked.GetValueOrDefault();
                case ArchiveProblemInfoType.BadSmartStatus: return error.BadSmartStatus.GetValueOrDefault();
            }

            return false;
        }

        /// <summary>
        /// A type with no case gives Guid.Empty, which ArchiveProblemInfo passes straight into the
        /// Problem it saves.
        /// </summary>
        public static Guid GetErrorId(ArchiveProblemInfoType type)
        {
            switch (type)
            {
                case ArchiveProblemInfoType.ErrorAllDrives: return ProblemIdentifiers.ArchiveAllDrivesIsBrokenId;
                case ArchiveProblemInfoType.ErrorDb: return ProblemIdentifiers.ArchiveDbIsBrokenId;
                case ArchiveProblemInfoType.ErrorFrameSaving: return ProblemIdentifiers.ArchiveFrameSavingIsBrokenId;
                case ArchiveProblemInfoType.ErrorFramesShrinked: return ProblemIdentifiers.ArchiveFramesShrinkedIsBrokenId;
                case ArchiveProblemInfoType.BadSmartStatus: return ProblemIdentifiers.BadDriveSmartStatusId;
            }

            return Guid.Empty;
        }
    }
}
