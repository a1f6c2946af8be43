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
                string filepath = string.Format(CultureInfo.InvariantCulture, @"{0}\cmd.exe", Environment.SystemDirectory);

                string commandExtender = string.Format(CultureInfo.InvariantCulture, @"{0}", command);
                commandExtender = string.Format(" /C \"{0}\"", commandExtender);
                ProcessStartInfo procStartInfo = new ProcessStartInfo(filepath, commandExtender);
                procStartInfo.RedirectStandardOutput = true;
                procStartInfo.RedirectStandardError = true;
                procStartInfo.RedirectStandardInput = true;
                procStartInfo.UseShellExecute = false;
                procStartInfo.CreateNoWindow = true;


                Process proc = new Process();
                proc.StartInfo = procStartInfo;
                proc.Start();
                result = proc.StandardOutput.ReadToEnd();
                _errorMessage = proc.StandardError.ReadToEnd();
                proc.Close();
                proc.Dispose();
                proc = null;
            }
            catch (Exception exp)
            {
                _errorMessage = exp.Message;
            }

            return result;

        }
    }
}
