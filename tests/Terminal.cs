using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Autorun.Tests
{
    /// <summary>
    /// Autorun.exe started under Mono in a fresh folder, inside a detached tmux of its own, with
    /// stubs/ first on PATH and TMPDIR in that folder, as a user starts it from the README.
    /// </summary>
    internal sealed class Terminal : IDisposable
    {
        private static int mCount = 0;
        private string mSocket;
        private string mFolder;

        public Terminal()
        {
            mSocket = "autorun-" + Process.GetCurrentProcess().Id + "-" + Interlocked.Increment(ref mCount);
            mFolder = Path.Combine(Path.GetTempPath(), mSocket);
            Directory.CreateDirectory(mFolder);
        }

        /// <summary>
        /// The path of a file in the folder the program is started from.
        /// </summary>
        public string InFolder(string pName)
        {
            return Path.Combine(mFolder, pName);
        }

        public void Start(string pArgs = "")
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string stubs = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", "stubs"));
            string command = "PATH='" + stubs + "':\"$PATH\" TMPDIR='" + mFolder + "' mono '" + Path.Combine(bin, "Autorun.exe") + "' " + pArgs;
            Tmux("new-session", "-d", "-s", "autorun", "-x", "100", "-y", "40", "-c", mFolder, command, ";", "set-option", "-t", "autorun", "remain-on-exit", "on");
        }

        /// <summary>
        /// Starts the menu on pList as Autorun.xml, or on no file when pList is null, and returns
        /// the screen once the prompt shows.
        /// </summary>
        public string Open(string pList)
        {
            if (pList != null) File.WriteAllText(InFolder("Autorun.xml"), pList);
            Start();
            return WaitFor("lancer :");
        }

        public void Keys(params string[] pKeys)
        {
            foreach (string key in pKeys)
            {
                Tmux("send-keys", "-t", "autorun", key);
                Thread.Sleep(300);
            }
        }

        public string Screen()
        {
            return Tmux("capture-pane", "-p", "-t", "autorun");
        }

        public bool Ended()
        {
            return Tmux("display-message", "-p", "-t", "autorun", "#{pane_dead}").Trim() == "1";
        }

        /// <summary>
        /// Polls the screen until it holds pText, and returns it.
        /// </summary>
        public string WaitFor(string pText)
        {
            return WaitUntil(() => Screen().Contains(pText), "the screen to show " + pText);
        }

        public string WaitUntil(Func<bool> pCondition, string pWhat)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!pCondition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting for " + pWhat + ". Screen:\n" + Screen());
                Thread.Sleep(200);
            }
            return Screen();
        }

        public string Prompt()
        {
            string[] lines = Screen().Split('\n');
            foreach (string line in lines)
            {
                int at = line.IndexOf("lancer :");
                if (at >= 0) return line.Substring(at + 8).Trim();
            }
            return null;
        }

        private string Tmux(params string[] pArgs)
        {
            ProcessStartInfo info = new ProcessStartInfo("tmux");
            info.Arguments = "-L " + mSocket;
            foreach (string arg in pArgs)
            {
                info.Arguments += " \"" + arg.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.StandardOutputEncoding = System.Text.Encoding.UTF8;
            info.EnvironmentVariables.Remove("TMUX");
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public void Dispose()
        {
            Tmux("kill-server");
            try
            {
                Directory.Delete(mFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
