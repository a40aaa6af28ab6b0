// Stand-in for the appliance's TLS certificate (not in the code; the appliance loads it from a file): made on the
// first start with the openssl command line into the stand-in's data folder. ca.pem is a CA that a client may trust
// (its subject unique per data folder, as Mono's trust store files roots by subject hash); command.pfx holds the
// server certificate (CN and DNS name SSLCommandServer) and its key, in the PKCS#12 form that Mono reads (3DES), for
// AbstractSSLServer's X509Certificate.CreateFromCertFile.
using System;
using System.Diagnostics;
using System.IO;

namespace ApplianceStandIn
{
	static class CommandChannelCertificate
	{
		public const string HostName = "SSLCommandServer";

		public static string Ensure(string dir)
		{
			string pfx = Path.Combine(dir, "command.pfx");
			if (File.Exists(pfx))
				return pfx;
			File.WriteAllText(Path.Combine(dir, "command.ext"), "subjectAltName=DNS:" + HostName + "\nbasicConstraints=CA:FALSE\n");
			OpenSsl(dir, "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 -subj \"/CN=valreNo-stand-in-CA " + Guid.NewGuid().ToString("N") + "\"");
			OpenSsl(dir, "req -newkey rsa:2048 -nodes -keyout command.key -out command.csr -subj /CN=" + HostName);
			OpenSsl(dir, "x509 -req -in command.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out command.pem -days 3650 -extfile command.ext");
			OpenSsl(dir, "pkcs12 -export -in command.pem -inkey command.key -out command.pfx.tmp -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
			File.Move(Path.Combine(dir, "command.pfx.tmp"), pfx);
			return pfx;
		}

		static void OpenSsl(string dir, string arguments)
		{
			ProcessStartInfo psi = new ProcessStartInfo("openssl", arguments);
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			psi.RedirectStandardError = true;
			using (Process p = Process.Start(psi))
			{
				string err = p.StandardError.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
					throw new Exception("openssl " + arguments + " failed: " + err);
			}
		}
	}
}
