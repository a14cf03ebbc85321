// Stand-in for the maker's ServiceTools library (not served by any registry): opens a port in
// Windows' firewall through netsh.
namespace ServiceTools
{
    public static class FirewallRules
    {
        public static void AddPortRule(int port, string ruleName, string protocol)
        {
            ProcessRunner.Run("netsh", $"advfirewall firewall add rule name=\"{ruleName}\" dir=in action=allow protocol={protocol} localport={port}");
        }
    }
}
