namespace Setup
{
    using System;
    using System.Collections;
    using System.Configuration.Install;
    using System.Reflection;
    using DriverInstaller;

    /// <summary>
    /// Does a setup's part for the driver installer: gives it the installer assembly's path and
    /// raises its after-install step, as installutil does.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Driver driver = new Driver();
            driver.Context = new InstallContext();
            driver.Context.Parameters["assemblypath"] = typeof(Driver).Assembly.Location;
            MethodInfo onAfterInstall = typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic);
            onAfterInstall.Invoke(driver, new object[] { new Hashtable() });
            Console.WriteLine("Install step finished.");
        }
    }
}
