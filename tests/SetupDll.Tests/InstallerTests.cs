/*
 * Drives SetupDll's installer in-process by calling InstallUtil.Main, as the setup would. It then
 * checks which message-box captions appeared and whether a file named "registered" exists in the
 * 32 or 64 folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SetupDll.Tests
{
    // Runs SetupDll's jobs as the setup does, through the stand-in InstallUtil on a fresh install folder
    // that holds SetupDll.dll, two more files and the stand-in registry scripts.
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random temp folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public InstallerTests()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in new[] { "SetupDll.dll", "32/registry.cmd", "64/registry64.cmd" })
            {
                // The copied files keep their subfolder paths, so the subfolder must exist before
                // File.Copy.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
                File.Copy(Path.Combine(output, file), Path.Combine(dir, file));
            }
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
            // Each test starts as AMD64 unless it sets its own value, which is why tests with no
            // architecture expect the 64 folder.
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "AMD64");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", null);
            Directory.Delete(dir, true);
        }

        // Runs InstallUtil with the given options on the folder and returns the caption of each box, answered with OK.
        private List<string> Run(params string[] options)
        {
            var captions = new List<string>();
            // A Windows Forms timer only ticks while a message loop runs, such as a modal box's.
            // Every 200 ms it records and closes each open form, so the captions come back in the
            // order the boxes appeared.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    captions.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            try
            {
                // InstallUtil takes the last argument as the assembly path, so the options and
                // /targetDir go before it.
                InstallUtil.Main(options.Concat(new[] { "/targetDir=" + dir, Path.Combine(dir, "SetupDll.dll") }).ToArray());
            }
            finally
            {
                timer.Dispose();
            }
            return captions;
        }

        private bool Registered(string folder) => File.Exists(Path.Combine(dir, folder, "registered"));

        /// <summary>
        /// When PROCESSOR_ARCHITEW6432 is AMD64, the 64 script is expected even though
        /// PROCESSOR_ARCHITECTURE is x86.
        /// </summary>
        [Theory]
        [InlineData("AMD64", null, "64", "32")]
        [InlineData("x86", null, "32", "64")]
        [InlineData("x86", "AMD64", "64", "32")]
        public void InstallRegistersDriverWithScriptOfArchitecture(string arch, string wow, string used, string unused)
        {
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", arch);
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", wow);

            Assert.Empty(Run());
            Assert.True(Registered(used));
            Assert.False(Registered(unused));
        }

        [Fact]
        public void InstallWithoutScriptShowsErrorThenInformation()
        {
            File.Delete(Path.Combine(dir, "64/registry64.cmd"));

            Assert.Equal(new[] { "", "Information" }, Run());
        }

        [Fact]
        public void UninstallUnregistersDriverAndDeletesFiles()
        {
            // Installs first, so uninstall finds a registered driver.
            Run();

            Assert.Equal(new[] { "", "", "" }, Run("/u"));
            Assert.False(Registered("64"));
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void UninstallWithoutInstallShowsInformationThenFiles()
        {
            Assert.Equal(new[] { "Information", "", "", "" }, Run("/u"));
            Assert.Empty(Directory.GetFiles(dir));
        }
    }
}
