using System.IO;

namespace MiroNex.Common
{
    /// <summary>
    /// Problem texts by locale, then by problem id; read once from the Translate folder.
    /// </summary>
    public static class ProblemsLocalization
    {
        public static readonly Dictionary<string, Dictionary<Guid, string>> TranslatedDescriptionsDictionary =
            Read(MonitoringGlobals.MonitoringTranslatingFile);

        public static readonly Dictionary<string, Dictionary<Guid, string>> TranslatedSubjectsDictionary =
            Read(MonitoringGlobals.MonitoringSubjectTranslatingFile);

        private static Dictionary<string, Dictionary<Guid, string>> Read(string path)
        {
            return JsonConverter.DeserializeObject<Dictionary<string, Dictionary<Guid, string>>>(File.ReadAllText(path));
        }
    }
}
