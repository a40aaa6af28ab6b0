using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace ApplianceMgr
{
    /// <summary>
    /// ApplianceMgr.exe, installed once: runs the App of ApplianceManager.dll from the bin folder the self-update
    /// fills (SelraTec copies bin\TEMP there) when one is there, else the one beside this exe.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            string exeDir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                // A domain based in the chosen folder, so ApplianceManager.dll and the files updated with it bind
                // from there, not from beside this exe.
                string bin = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Northwind Devices", "Appliance Manager", "bin");
                AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
                setup.ApplicationBase = File.Exists(Path.Combine(bin, "ApplianceManager.dll")) ? bin : exeDir;
                AppDomain.CreateDomain("ApplianceManager", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
                return;
            }
            // What the update did not bring is taken from beside this exe.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string file = Path.Combine(exeDir, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            ((Application)Assembly.Load("ApplianceManager").CreateInstance("ApplianceMgr.App")).Run();
        }
    }
}
