/*
 * Checks that Program.Main given an unknown command prints only the usage line and returns, with
 * console output captured and then restored.
 */
namespace MiroNex.Tests;

public class ServiceCommandTests
{
    [Fact]
    public void UnknownCommand_PrintsUsageAndStartsNoServer()
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            Program.Main(new[] { "help" });
        }
        finally
        {
            Console.SetOut(console);
        }

        // Trim drops the final newline; the equality shows nothing else was printed.
        Assert.Equal("Usage: MiroNex install|uninstall|start|stop|status", output.ToString().Trim());
    }
}
