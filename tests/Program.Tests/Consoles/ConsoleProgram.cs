using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Program.Tests.Consoles
{
    /// <summary>
    /// Runs one of the console programs (or the appliance stand-in) under mono, as the README starts it, and
    /// collects what it prints. With terminal: true it runs inside `script`, which gives it a terminal for
    /// Console.ReadKey.
    /// </summary>
    sealed class ConsoleProgram : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public ConsoleProgram(string exe, string arguments, bool terminal = false)
        {
            string command = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + arguments;
            ProcessStartInfo info = terminal
                ? new ProcessStartInfo("script", "-qfc 'mono " + command + "' /dev/null")
                : new ProcessStartInfo("mono", command);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (terminal)
                info.EnvironmentVariables["TERM"] = "xterm";
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Type(string text, bool close = false)
        {
            process.StandardInput.Write(text);
            process.StandardInput.Flush();
            if (close)
                process.StandardInput.Close();
        }

        /// <summary>Waits until the output holds <paramref name="text"/> <paramref name="times"/> times.</summary>
        public bool WaitFor(string text, int times = 1)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < end)
            {
                string all = Output;
                int count = 0;
                for (int at = all.IndexOf(text); at >= 0; at = all.IndexOf(text, at + 1))
                    count++;
                if (count >= times)
                    return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public bool Exited(out int exitCode)
        {
            bool exited = process.WaitForExit(30000);
            exitCode = exited ? process.ExitCode : -1;
            return exited;
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
                // The program ended between the check and the kill (Mono then reports "Bad format").
            }
        }

        /// <summary>Trusts the CA that the appliance stand-in wrote into its data folder (ca.pem) the way Mono needs:
        /// a copy named by its subject hash in new-certs/Trust.</summary>
        public static void TrustCertificateAuthority(string dataDir)
        {
            string ca = Path.Combine(dataDir, "ca.pem");
            ProcessStartInfo hash = new ProcessStartInfo("openssl", "x509 -subject_hash -noout -in \"" + ca + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            using (Process p = Process.Start(hash))
                File.Copy(ca, Path.Combine(trust, p.StandardOutput.ReadToEnd().Trim() + ".0"), true);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
