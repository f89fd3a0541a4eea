namespace DriverInstaller.Tests
{
    using System;
    using System.Collections;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Xunit;

    /// <summary>
    /// Raises the real Driver's after-install step as example/ does, in a temporary folder that is
    /// the current folder and stands for the system folder; the installer's assembly path is
    /// App/Setup.dll in it, so the drivers are looked for in App/Driver.
    /// </summary>
    public class DriverTests : IDisposable
    {
        /// <summary>
        /// Read at construction, before the constructor changes the current folder, so Dispose can
        /// restore it.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string driverFolder;

        public DriverTests()
        {
            driverFolder = Path.Combine(Path.Combine(root, "App"), "Driver");
            Directory.CreateDirectory(Path.Combine(driverFolder, "USB-FTDI"));
            Directory.CreateDirectory(Path.Combine(root, "drivers"));
            Directory.CreateDirectory(Path.Combine(Path.Combine(root, "DriverStore"), "FileRepository"));
            // Set only after the layout exists, so the step sees a root that already has drivers
            // and DriverStore/FileRepository.
            Environment.CurrentDirectory = root;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(root, true);
        }

        [Fact]
        public void InstallsTheVcomInf()
        {
            RunAfterInstall();

            string inf = Path.Combine(Path.Combine(Path.Combine(driverFolder, "DAVE_VCOM"), "inf"), "driver.inf");
            // The inf path is compared only as text; the test never creates DAVE_VCOM.
            Assert.Contains("DefaultInstall 132 " + inf, File.ReadAllLines(Path.Combine(root, "setupapi.app.log")));
        }

        [Fact]
        public void RunsDpinstWhenNoFtdiDriverIsPresent()
        {
            string marker = WriteDpinst();

            RunAfterInstall();

            Assert.True(File.Exists(marker));
        }

        /// <summary>
        /// Either an ftdibus.sys file under drivers or an ftdibus.inf folder under FileRepository
        /// must keep the marker from appearing.
        /// </summary>
        [Theory]
        [InlineData("drivers/ftdibus.sys", false)]
        [InlineData("DriverStore/FileRepository/ftdibus.inf_amd64_1", true)]
        public void AnFtdiDriverPresentSkipsDpinst(string ftdiDriver, bool isFolder)
        {
            string marker = WriteDpinst();
            if (isFolder)
            {
                Directory.CreateDirectory(Path.Combine(root, ftdiDriver));
            }
            else
            {
                // An empty file is enough, since only its presence matters.
                File.WriteAllText(Path.Combine(root, ftdiDriver), string.Empty);
            }

            RunAfterInstall();

            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void AMissingDpinstIsLoggedAndTheStepStillReturns()
        {
            // No script is written here, so dpinstX64.exe is missing; an exception from the step
            // would reach the test through Invoke and fail it.
            RunAfterInstall();

            Assert.Contains("dpinstX64.exe", File.ReadAllText(Path.Combine(root, "log.txt")));
        }

        private void RunAfterInstall()
        {
            Driver driver = new Driver();
            driver.Context = new InstallContext();
            // Setup.dll itself is never created; its folder, App, is what leads to App/Driver.
            driver.Context.Parameters["assemblypath"] = Path.Combine(Path.Combine(root, "App"), "Setup.dll");
            // OnAfterInstall is protected on Installer, which is why NonPublic and Instance are
            // needed.
            MethodInfo onAfterInstall = typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic);
            onAfterInstall.Invoke(driver, new object[] { new Hashtable() });
        }

        /// <returns>The file that the written dpinst leaves behind when it runs.</returns>
        private string WriteDpinst()
        {
            string marker = Path.Combine(root, "dpinst.ran");
            string dpinst = Path.Combine(Path.Combine(driverFolder, "USB-FTDI"), "dpinstX64.exe");
            File.WriteAllText(dpinst, "#!/bin/sh\ntouch '" + marker + "'\n");
            // Waiting for chmod makes sure the script can be executed before the step runs.
            Process.Start("chmod", "+x '" + dpinst + "'").WaitForExit();
            return marker;
        }
    }
}
