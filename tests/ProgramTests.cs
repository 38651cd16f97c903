/*
 * Runs the built invoker the way a user does, as its own mono process or once inside a child
 * AppDomain, against install roots laid out under one fixed temp folder. Each test copies the
 * build output into a root's bin folder, writes the ini file that MSI_REGISTRY_FILE points at to
 * name the installed location, runs with command-line arguments, then checks only the files left
 * behind. The constructor deletes the whole work folder first, so every test starts empty. Because
 * all instances share that one folder, the tests depend on xUnit running the tests of a class one
 * at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Agilent.IQ.Tests
{
    /// <summary>
    /// The built program, started as a user starts it (mono, MONO_IOMAP=all) on install roots that the tests lay out
    /// and register as the installed location with the installer-registry stand-in.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Every one of these must sit in the test's base directory; File.Copy throws on a missing
        /// one, so the test fails inside MakeRoot.
        /// </summary>
        private static readonly string[] ProgramFiles = { "AgilentIQIQTInvoker.exe", "AgilentIQIQTInvoker.exe.config", "AgilentIQIQT.dll",
            "AgilentIQIQTHelper.dll", "AgilentIQIQTHelper.dll.config", "TLI.dll", "libwinstubs.so" };

        /// <summary>
        /// A fixed path rather than a unique one, so a crashed run's leftovers are still found and
        /// removed by the next constructor.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "iqt-program-tests");
        private readonly string registry;

        public ProgramTests()
        {
            // Clears any earlier run first; MakeRoot copies without overwrite and would throw on
            // files that were left over.
            Dispose();
            // Only the path is fixed here. The file exists only after Register, so a run before
            // that points the program at a missing file.
            registry = Path.Combine(work, "installer-registry.ini");
        }

        public void Dispose()
        {
            if (Directory.Exists(work))
            {
                Directory.Delete(work, true);
            }
        }

        /// <summary>
        /// Lays out an install root holding the built program in its bin folder.
        /// </summary>
        private string MakeRoot(string name)
        {
            string bin = Path.Combine(work, name, "bin");
            Directory.CreateDirectory(bin);
            foreach (string file in ProgramFiles)
            {
                // Copying without overwrite means MakeRoot called twice with one name throws.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(bin, file));
            }
            // Returns the parent of bin, which is where the program's IQProducts, OldIQProducts
            // and stray html files live.
            return Path.Combine(work, name);
        }

        private void Register(string installRoot)
        {
            // Rewrites the whole file, so only the latest registered root counts as the installed
            // location.
            File.WriteAllText(registry, "[{11111111-2222-3333-4444-555555555555}]\nUpgradeCode={6DAFE8FB-0FD2-4BC8-914F-6DB9F9CE40DF}\n" +
                "VersionMajor=1\nVersionMinor=0\nInstallLocation=" + installRoot + "\n");
        }

        private static void WriteFile(string path, string text)
        {
            // Creates missing parent folders, so nested product paths can be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private void Run(string root, string arguments)
        {
            // The exe path is quoted so roots with spaces still start. The arguments are appended
            // as given.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(root, "bin", "AgilentIQIQTInvoker.exe") + "\" " + arguments);
            info.UseShellExecute = false;
            // MONO_IOMAP=all lets Mono resolve backslash and case-mismatched paths, such as the
            // bin\TLI.dll path in the reference files.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MSI_REGISTRY_FILE"] = registry;
            using (Process process = Process.Start(info))
            {
                // Waits at most two minutes. The exit code is never checked; only the files on
                // disk are.
                Assert.True(process.WaitForExit(120000), "the program did not exit");
            }
        }

        [Fact]
        public void SilentRunWithOkFilesWritesReportsAndExits()
        {
            string root = MakeRoot("silent");
            Register(root);
            // The checksum is taken from the copy in this root, so the reference matches the
            // installed file and the row should read OK.
            string checksum = IQTHelper.IQTHelper.CalculateFileChecksum(Path.Combine(root, "bin", "TLI.dll"));
            WriteFile(Path.Combine(root, "IQProducts", "TWO WORDS", "base.xml"),
                "<Reference><Type>Base</Type><File Path=\"bin\\TLI.dll\" Checksum=\"" + checksum + "\" /></Reference>");

            // The product folder name contains a space.
            Run(root, "-p:TWO WORDS -ok -silent");

            string reports = Path.Combine(root, "IQProducts", "TWO WORDS", "Reports");
            // Assert.Single both requires exactly one html report and returns its path.
            string report = File.ReadAllText(Assert.Single(Directory.GetFiles(reports, "IQReport_*.html")));
            // The expected and the found checksum are both the computed value, followed by the OK
            // status.
            Assert.Contains("TLI.dll</td><td>" + checksum + "</td><td>" + checksum + "</td><td>OK", report);
            Assert.Single(Directory.GetFiles(reports, "IQReport_*.pdf"));
            // The report belongs in the product's Reports folder, never loose in the root.
            Assert.Empty(Directory.GetFiles(root, "*.html"));
        }

        [Fact]
        public void SilentRunOfUnknownProductExitsWithoutReport()
        {
            string root = MakeRoot("unknown");
            Register(root);

            Run(root, "-p:UNKNOWN -silent");

            // The search covers every subfolder, so no report was written anywhere for a product
            // that does not exist.
            Assert.Empty(Directory.GetFiles(root, "*.html", SearchOption.AllDirectories));
        }

        [Fact]
        public void StartUpRefreshBacksUpProductsAndCopiesInstalledOnes()
        {
            string installed = MakeRoot("installed");
            WriteFile(Path.Combine(installed, "IQProducts", "NEW", "base.xml"), "<Reference><Type>Base</Type></Reference>");
            string second = MakeRoot("second");
            WriteFile(Path.Combine(second, "IQProducts", "OLD", "base.xml"), "<Reference><Type>Base</Type></Reference>");
            Register(installed);

            // The run starts from the second root while the installed root is registered, which
            // triggers the start-up refresh of the second root's products.
            Run(second, "-p:UNKNOWN -silent");

            string backup = Assert.Single(Directory.GetDirectories(Path.Combine(second, "OldIQProducts")));
            Assert.True(File.Exists(Path.Combine(backup, "OLD", "base.xml")));
            // Only NEW remains: OLD was moved into the single backup folder and the installed
            // products were copied in.
            Assert.Equal(new[] { Path.Combine(second, "IQProducts", "NEW") }, Directory.GetDirectories(Path.Combine(second, "IQProducts")));
            // The installed root keeps its products, so they were copied, not moved.
            Assert.True(File.Exists(Path.Combine(installed, "IQProducts", "NEW", "base.xml")));

            // An installed location with no products to copy leaves the products in place.
            Register(MakeRoot("empty"));
            // The registered root now has no IQProducts folder, so the refresh has nothing to
            // copy.
            Run(second, "-p:UNKNOWN -silent");
            Assert.Equal(new[] { Path.Combine(second, "IQProducts", "NEW") }, Directory.GetDirectories(Path.Combine(second, "IQProducts")));
        }

        [Fact]
        public void ExitCleansUpAndTellsTheCallingDomain()
        {
            string root = MakeRoot("domain");
            Register(root);
            WriteFile(Path.Combine(root, "left_over.html"), "<html></html>");
            string previous = Environment.GetEnvironmentVariable("MSI_REGISTRY_FILE");
            // ExecuteAssembly runs in this process and reads this process's environment, so the
            // variable is set here and restored in finally to keep it from leaking into other
            // tests.
            Environment.SetEnvironmentVariable("MSI_REGISTRY_FILE", registry);
            try
            {
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = Path.Combine(root, "bin");
                AppDomain domain = AppDomain.CreateDomain("Invoker", null, setup);
                // Hands this domain to the program under the CallingDomain key, so that on exit it
                // can set IsExecutionCompleted on it.
                domain.SetData("CallingDomain", AppDomain.CurrentDomain);
                domain.ExecuteAssembly(Path.Combine(root, "bin", "AgilentIQIQTInvoker.exe"), new[] { "-p:UNKNOWN", "-silent" });
                // Unloading completes before the assertions read the data set on this domain.
                AppDomain.Unload(domain);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MSI_REGISTRY_FILE", previous);
            }

            Assert.Equal("Yes", AppDomain.CurrentDomain.GetData("IsExecutionCompleted"));
            // The stray html file in the root is deleted as part of exiting.
            Assert.False(File.Exists(Path.Combine(root, "left_over.html")));
        }
    }
}
