/*
 * Runs commands through ShellCommandManager.ExecuteCommandSync and checks what comes back:
 * standard output is the return value, and standard error comes back through the ref argument. The
 * tests check that both streams are captured, that quotes and backslashes arrive unchanged, and
 * that the call still ends when the command waits on input or floods standard error.
 */
using System.Threading.Tasks;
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

            // The echo fills standard output and the failing ls fills standard error, so one call
            // exercises both streams.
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

        [Fact]
        public async Task ACommandReadingInputOrWritingManyErrorsDoesNotStall()
        {
            string error = null;

            // cat returns only once its input ends, and a million bytes go to standard error
            // before the final echo, so this finishes only if input is closed and standard error
            // is read while the command runs.
            Task<string> run = Task.Run(() => new ShellCommandManager().ExecuteCommandSync("cat; head -c 1000000 /dev/zero >&2; echo i11", ref error));

            // WhenAny returns the run task only if it completes before the 60-second delay;
            // otherwise the test fails here rather than hanging.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(60000)));
            Assert.Equal("i11\n", await run);
            Assert.Equal(1000000, error.Length);
        }
    }
}
