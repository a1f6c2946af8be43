/*
 * Runs a shell command synchronously through cmd.exe or /bin/sh, returns its standard output, and
 * hands back its standard error text through the ref parameter.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace DalsaTra.ActiveDirectory.Persistance.ShellCommand
{
    public class ShellCommandManager
    {

        public string ExecuteCommandSync(string command, ref string _errorMessage)
        {
            string result = string.Empty;
            try
            {
                // Off Windows there is no cmd.exe: the command goes to the POSIX shell.
                bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                // For example, C:\Windows\system32\cmd.exe when SystemDirectory is
                // C:\Windows\system32.
                string filepath = windows ? string.Format(CultureInfo.InvariantCulture, @"{0}\cmd.exe", Environment.SystemDirectory) : "/bin/sh";

                string commandExtender = string.Format(CultureInfo.InvariantCulture, @"{0}", command);
                // The POSIX shell gets the command as one quoted argument, its backslashes and quotes escaped.
                commandExtender = windows ? string.Format(" /C \"{0}\"", commandExtender) : string.Format("-c \"{0}\"", commandExtender.Replace("\\", "\\\\").Replace("\"", "\\\""));
                ProcessStartInfo procStartInfo = new ProcessStartInfo(filepath, commandExtender);
                procStartInfo.RedirectStandardOutput = true;
                procStartInfo.RedirectStandardError = true;
                procStartInfo.RedirectStandardInput = true;
                // Redirecting the standard streams requires UseShellExecute to be false.
                procStartInfo.UseShellExecute = false;
                procStartInfo.CreateNoWindow = true;


                Process proc = new Process();
                proc.StartInfo = procStartInfo;
                proc.Start();
                // Nothing is written to the command's input, so it is closed: a command that
                // reads it ends instead of waiting. The error stream is read alongside the
                // output, so neither pipe can fill up and stall the command.
                proc.StandardInput.Close();
                var errorReader = proc.StandardError.ReadToEndAsync();
                result = proc.StandardOutput.ReadToEnd();
                // Waits for the error text only after the output has reached its end. An empty
                // error stream yields an empty string, so every successful run overwrites the ref
                // value.
                _errorMessage = errorReader.Result;
                proc.Close();
                proc.Dispose();
                proc = null;
            }
            catch (Exception exp)
            {
                // A failure to start the process or read its streams puts the exception message in
                // the ref parameter and returns whatever output was read so far, usually none; no
                // exception escapes.
                _errorMessage = exp.Message;
            }

            return result;

        }
    }
}
