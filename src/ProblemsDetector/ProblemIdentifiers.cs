/*
 * Holds fixed GUIDs, each naming one kind of detected problem: non-responding computer or server,
 * license, configuration sync, overload, reserve mode, video, sound, archive and drive SMART
 * problems. ServerProblemInfo saves problems tagged with ServerNotResponsingId. Guid.Parse accepts
 * both the braced and the plain forms used here, so the braces do not change the value.
 */
namespace MiroNex.ProblemsDetector
{
    internal static class ProblemIdentifiers
    {
        public static Guid ComputerNotResponsingId = Guid.Parse("39D9DBD2-C1D6-4AEF-A792-AA786BAD3A5D");
        public static Guid ServerNotResponsingId = Guid.Parse("477BA337-88E3-476F-9119-392F999E8804");
        public static Guid LicenseProblemId = Guid.Parse("{DADC7937-68CF-458C-9938-95CFF08DC4EC}");
        public static Guid NoConfigSynchronizationId = Guid.Parse("{0EFE234B-A4D7-40D2-9A91-9492D430D514}");
        public static Guid SubSystemsOverloadId = Guid.Parse("{6A7DE090-E85B-4001-9536-66644CED6B2D}");
        public static Guid ReservedModeActivatedId = Guid.Parse("{1916ECE1-5AE6-4202-96E1-19872B66F492}");
        public static Guid MainVideoErrorId = Guid.Parse("e2e019a3-fbb7-4186-a0e5-8c54e91bd461");
        public static Guid AltVideoErrorId = Guid.Parse("DDC09A7C-2119-408D-A708-794AE9ACDE09");
        public static Guid SoundErrorId = Guid.Parse("C2E1D166-7E3B-4912-8FCC-29805282F2C5");
        public static Guid ArchiveAllDrivesIsBrokenId = Guid.Parse("c1365c24-5a93-4573-aed7-adeb81f9072f");
        public static Guid ArchiveFrameSavingIsBrokenId = Guid.Parse("cd0b08c4-7628-4187-a271-41e6d5e7e242");
        public static Guid ArchiveDbIsBrokenId = Guid.Parse("450a0e34-21c5-40b3-bd7a-14866c5e96cb");
        public static Guid ArchiveFramesShrinkedIsBrokenId = Guid.Parse("0ae19eed-cc8a-4683-aa66-6d8879a564ba");
        public static Guid BadDriveSmartStatusId = Guid.Parse("{336D9B9B-BEAB-4A33-A00C-8135CDCC3CF9}");
    }
}
