// Stand-in that replaces the maker's mail library (not served by any registry).
using MiroNex.Settings;

namespace EmailSessionNamespace
{
    public class EmailSettings
    {
        public string[] AddressTo { get; set; }
        public string AddressFrom { get; set; }
        public string RefreshToken { get; set; }
        public string SmtpServerAddress { get; set; }
        public string SmtpServerPass { get; set; }
        public int SmtpServerPort { get; set; }
        public string SmtpUserName { get; set; }
        public SmtpAuthorizationType SmtpAuthorizationType { get; set; }
    }
}
