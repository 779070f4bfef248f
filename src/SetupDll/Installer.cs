/*
 * Runs as a custom action inside a setup package. When the install framework installs or
 * uninstalls the assembly, the registered event handlers run a command script from a "64" or "32"
 * subfolder beside the installed assembly, passing "install" or "uninstall" as its argument. The
 * constructor detects the architecture once and keeps it in a field, and that field later decides
 * which script runs. A nonzero script exit code is shown in an information box. After uninstall,
 * the files in the directory named by the "targetDir" context parameter are deleted, and then the
 * directory itself.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace SetupDll
{
    /// <summary>
    /// RunInstaller(true) lets installation tools such as InstallUtil find this class and invoke it
    /// through reflection.
    /// </summary>
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private const string REGISTRY_FILE_NAME_X86 = "registry.cmd";
        private const string REGISTRY_FILE_NAME_64 = "registry64.cmd";
        private const string WARNING_MESSAGE = "Please close any Contoso Labs programs before continuing.\n";
        private const string WIN64_LOCATION = "64";
        private const string WIN32_LOCATION = "32";
        /// <summary>
        /// This is set once in the constructor, and ProcessBatchFile reads it to choose both the
        /// subfolder and the script name.
        /// </summary>
        private bool is64bit;

        public Installer()
        {
            // This call is required by the Designer.
            InitializeComponent();

            // These events fire around the base Install and Uninstall calls. The "install" script
            // runs only after the files are in place, and the "uninstall" script runs before they
            // are removed, so the script file still exists when it is launched.
            BeforeInstall += new InstallEventHandler(Installer_BeforeInstall);
            AfterInstall += new InstallEventHandler(Installer_AfterInstall);
            BeforeUninstall += new InstallEventHandler(Installer_BeforeUnInstall);
            AfterUninstall += new InstallEventHandler(Installer_AfterUnInstall);
            is64bit = Is64BitArchitecture();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private System.ComponentModel.Container components = null;
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion

        #region Launch bat files
        /// <summary>
        /// Runs folder\fileName under the installed assembly's directory, hidden, with that folder
        /// as the working directory and action as the only argument. It returns the script's exit
        /// code, or -1 after showing the exception message if starting or waiting throws. For
        /// example, action "install", folder "64" and fileName "registry64.cmd" run
        /// &lt;dir&gt;\64\registry64.cmd with the argument install.
        /// </summary>
        private int LaunchBatchFile(string action, string folder, string fileName)
        {
            string targetDir = Path.Combine(GetTargetDir(), folder);
            Process process = new Process();
            try
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = Path.Combine(targetDir, fileName);
                process.StartInfo.Arguments = action;
                process.StartInfo.WorkingDirectory = targetDir;
                process.Start();
                // This waits in one-second slices and pumps window messages between them, so the
                // setup UI thread keeps responding while the script runs.
                while (!process.HasExited)
                {
                    process.WaitForExit(1000);
                    Application.DoEvents();
                }
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return -1;
            }
            finally
            {
                // Close releases the process handle on every path, including after an exception,
                // but it does not stop the process.
                process.Close();
            }
        }
        #endregion

        private string GetTargetDir()
        {
            // The install framework supplies "assemblypath" as this assembly's full path, and only
            // its directory is kept.
            return Path.GetDirectoryName(Context.Parameters["assemblypath"]);
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        private void Installer_BeforeUnInstall(object sender, InstallEventArgs e)
        {
            // A nonzero exit code is reported to the user, but the uninstall still goes on.
            int iResult = ProcessBatchFile("uninstall");
            if (iResult != 0)
            {
                ShowInfoMessage("Driver has been uninstalled incorrectly. Code " + iResult.ToString());
            }
        }

        private int ProcessBatchFile(string action)
        {
            if (is64bit)
                return LaunchBatchFile(action, WIN64_LOCATION, REGISTRY_FILE_NAME_64);
            return LaunchBatchFile(action, WIN32_LOCATION, REGISTRY_FILE_NAME_X86);
        }

        private void Installer_AfterUnInstall(object sender, InstallEventArgs e)
        {
            // This directory comes from its own context parameter and is separate from the
            // assembly directory used to locate the scripts.
            string targetDir = Context.Parameters["targetDir"];
            if (Directory.Exists(targetDir))
            {
                try
                {
                    // Remove all files from result directory
                    string[] fileList = Directory.GetFiles(targetDir, "*.*");
                    foreach (string s in fileList)
                    {
                        MessageBox.Show(s);
                        File.Delete(s);
                    }
                }
                catch
                {
                }
                // Remove directory
                try
                {
                    // A non-recursive delete succeeds only on an empty directory, and any failure
                    // here is swallowed so the uninstall still completes.
                    Directory.Delete(targetDir);
                }
                catch
                {
                }
            }
        }

        private void Installer_AfterInstall(object sender, InstallEventArgs e)
        {
            int iResult = ProcessBatchFile("install");
            if (iResult != 0)
            {
                ShowInfoMessage("Driver has been installed incorrectly");
            }

        }

        private void Installer_BeforeInstall(object sender, InstallEventArgs e)
        {
        }

        private void ShowInfoMessage(string text)
        {
            MessageBox.Show(text, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private bool Is64BitArchitecture()
        {
            // To detect 64-bit architecture, check environment variables PROCESSOR_ARCHITECTURE and PROCESSOR_ARCHITEW6432.
            // Since there's an environment var set in Wow64 when your app is running under WOW (x86 emulation on x64):
            string arch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            string wow = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            // A 32-bit process on 64-bit Windows sees PROCESSOR_ARCHITECTURE "x86" with
            // PROCESSOR_ARCHITEW6432 set, so this returns true. A native 64-bit process sees a
            // value such as "AMD64" and also returns true. Only "x86" with no WOW variable gives
            // false.
            return (arch.ToLower() != "x86") || (wow != null);
        }
    }
}
