namespace DriverInstaller
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class to configure driver for DAVE Hub internal communication
    /// </summary>
    [RunInstaller(true)]
    public class Driver : Installer
    {
        private IContainer components;

        public Driver()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Driver errors are logged, never rethrown, so setup completes even if no driver installs.
        /// </summary>
        protected override void OnAfterInstall(IDictionary savedState)
        {
            // Runs base handlers first, so AfterInstall subscribers finish before any driver is
            // installed.
            base.OnAfterInstall(savedState);
            // AssemblyPath is this installer's own file, so drivers sit in a Driver folder beside
            // it, e.g. C:\App\Setup.dll gives C:\App\Driver.
            string davepath = Path.Combine(
                Path.GetDirectoryName(Context.Parameters["AssemblyPath"]),
                @"Driver");
            bool isVcomAdded = false;
            string driverPath = string.Empty;

            // The virtual COM driver is always installed, with no check for an existing copy.
            string vcomDriverFile = Path.Combine(Path.Combine(Path.Combine(davepath, "DAVE_VCOM"), "inf"), "driver.inf");
            isVcomAdded = true;
            try
            {
                // Install driver
                Setupapi.InstallHinfSection(IntPtr.Zero, IntPtr.Zero, "DefaultInstall 132 " + vcomDriverFile, 0);
            }
            catch (Exception ex)
            {
                // Failures are appended to log.txt in the current directory, not the install
                // folder, and never fail the setup.
                File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "log.txt"), "\n" + ex.Message);
            }

            // Check if USB-FTDI driver is added, if not install it
            if (Directory.GetFiles(Path.Combine(Environment.SystemDirectory, "drivers"), "ftdibus.sys", SearchOption.TopDirectoryOnly).Length <= 0
                && Directory.GetDirectories(Path.Combine(Path.Combine(Environment.SystemDirectory, "DriverStore"), "FileRepository"), "*ftdibus*", SearchOption.TopDirectoryOnly).Length <= 0)
            {
                // Reached only when neither System32\drivers\ftdibus.sys nor a
                // DriverStore\FileRepository folder matching *ftdibus* exists; either one skips
                // this install.
                driverPath = Path.Combine(davepath, @"USB-FTDI");
                isVcomAdded = false;
                // This checks the OS, not the process, so a 32-bit setup on 64-bit Windows still
                // runs dpinstX64.exe.
                if (Environment.Is64BitOperatingSystem)
                {
                    driverInstall(driverPath, isVcomAdded, @"dpinstX64.exe");
                }
                else
                {
                    driverInstall(driverPath, isVcomAdded, @"dpinstX86.exe");
                }
            }
        }

        private void driverInstall(string driverPath, bool inf, string fileName)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(driverPath + "\\" + fileName)
                {
                    UseShellExecute = false,
                    Verb = @"runas",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true
                };
                // Execute the file with admin permission for registering the drivers.
                Process processCheckDriverExecution = new Process()
                {
                    EnableRaisingEvents = true,
                    StartInfo = psi
                };

                processCheckDriverExecution.Start();
                // Blocks setup until dpinst exits. Its exit code is not read, so only exceptions
                // from starting it reach the log.
                processCheckDriverExecution.WaitForExit();
                processCheckDriverExecution.Dispose();
            }
            catch (Exception ex)
            {
                File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "log.txt"), "\n" + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Using setupapi.dll for registering and uninstalling inf driver files
        /// </summary>
        public static class Setupapi
        {
            /// <summary>
            /// Using Setupapi Dll inside C# Namespace
            /// </summary>
            /// <param name="hwnd">A window handle</param>
            /// <param name="ModuleHandle">The handle of the DLL module that contains the specified internal function. This is equivalent to the application's instance handle, which is returned by the GetModuleHandle function.</param>
            /// <param name="CmdLineBuffer">The second parameter of the internal function. This is usually a string that the caller passed in to rundll32.exe as the DLL name.</param>
            /// <param name="nCmdShow">The third parameter that was passed in to the internal function. This is typically an integer that identifies how a window is to be shown. The following values that are defined in winuser.h: SW_HIDE,	SW_RESTORE,	SW_SHOW,	SW_SHOWDEFAULT,	SW_SHOWMAXIMIZED,	SW_SHOWMINIMIZED,	SW_SHOWMINNOACTIVE,	SW_SHOWNA,	SW_SHOWNOACTIVATE,	SW_SHOWNORMAL</param>
            [DllImport("Setupapi.dll", EntryPoint = "InstallHinfSection", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
            public static extern void InstallHinfSection([In] IntPtr hwnd, [In] IntPtr ModuleHandle, [In][MarshalAs(UnmanagedType.LPWStr)] string CmdLineBuffer, int nCmdShow);

        }
    }
}
