using DalsaTra.ActiveDirectory.Persistance.ShellCommand;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A command run through this machine's shell (ShellCommandManager).
    /// </summary>
    public class ShellCommandTests
    {
        [Fact]
        public void ACommandGivesItsOutputAndItsErrors()
        {
            string error = null;

            string output = new ShellCommandManager().ExecuteCommandSync("echo i11; ls /no-such-i11", ref error);

            Assert.Equal("i11\n", output);
            Assert.Contains("/no-such-i11", error);
        }

        [Fact]
        public void QuotesAndBackslashesReachTheShell()
        {
            string error = null;

            string output = new ShellCommandManager().ExecuteCommandSync("printf '%s\\n' \"bar  two\" 'c:\\temp'", ref error);

            Assert.Equal("bar  two\nc:\\temp\n", output);
        }
    }
}
