using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Threading;
using SELLELIN.AppliancePluginLibrary;
using SELLELIN.AppliancePluginLibrary.AdminComponents.Licensing;
using SELLELIN.valreNo.CommBase;
using Xunit;

namespace Program.Tests.Plugin
{
    /// <summary>
    /// The licensing screen's install (LicensingViewModel.DoInstallLicense): the .lic file is checked on the PC with the
    /// keys in PlatformDataFolder\bin (module.dat, sellelin.dat) before anything goes to the appliance. The keys here
    /// are throwaway keys made by the test; the product's keys are not present.
    /// </summary>
    public class LicensingTests
    {
        /// <summary>
        /// Runs in an AppDomain of its own, where PresentationFramework (absent under Mono; IMain names its Window)
        /// resolves to the stand-in in stubs/PresentationFramework, so that no other test sees that stand-in.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            public Runner(string standIn)
            {
                AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                    args.Name.StartsWith("PresentationFramework,") ? Assembly.LoadFrom(standIn) : null;
            }

            /// <returns>Why the install stopped</returns>
            public string Install(string platform, string licenceFile)
            {
                // The host's main window only has to answer PlatformDataFolder.
                typeof(ServicesContainer).GetProperty("Main").SetValue(null, new MainProxy(platform).GetTransparentProxy());
                // No appliance is attached: a licence passing the check would go on to the appliance's agreements.
                LicensingViewModel vm = (LicensingViewModel)FormatterServices.GetUninitializedObject(typeof(LicensingViewModel));
                try
                {
                    vm.DoInstallLicense(licenceFile, null, CancellationToken.None);
                    return "installed";
                }
                catch (Exception e)
                {
                    return e.InnerException != null ? e.InnerException.Message : e.GetType().Name;
                }
            }
        }

        class MainProxy : RealProxy
        {
            readonly string folder;

            public MainProxy(string folder) : base(typeof(IMain))
            {
                this.folder = folder;
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object result = call.MethodName == "get_PlatformDataFolder" ? folder : null;
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        static string Install(string platform, string licenceFile)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            string standIn = Path.GetFullPath(Path.Combine(bin, "../../../../stubs/PresentationFramework/bin/Debug/PresentationFramework.dll"));
            AppDomain domain = AppDomain.CreateDomain("licensing", null, new AppDomainSetup { ApplicationBase = bin });
            try
            {
                Runner runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName,
                    false, BindingFlags.Default, null, new object[] { standIn }, null, null);
                return runner.Install(platform, licenceFile);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void LicenceSignedWithAnotherKeyIsRefusedBeforeItIsSent()
        {
            string platform = Path.Combine(Path.GetTempPath(), "plugin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(platform, "bin"));
            try
            {
                RSACryptoServiceProvider moduleKey = new RSACryptoServiceProvider(1024);
                RSACryptoServiceProvider vendorKey = new RSACryptoServiceProvider(1024);
                File.WriteAllText(Path.Combine(platform, "bin", "module.dat"), moduleKey.ToXmlString(true));
                File.WriteAllText(Path.Combine(platform, "bin", "sellelin.dat"), vendorKey.ToXmlString(false));

                LicenseInfo licence = new LicenseInfo();
                licence.Version = 1;
                licence.HWData = Environment.MachineName;
                licence.ExpirationTime = DateTime.Now.AddYears(1);
                string foreign = Path.Combine(platform, "foreign.lic");
                licence.Save(foreign, new RSACryptoServiceProvider(1024), moduleKey);

                Assert.Equal("License signature invalid", Install(platform, foreign));
            }
            finally
            {
                try { Directory.Delete(platform, true); } catch (IOException) { }
            }
        }
    }
}
