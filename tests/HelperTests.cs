/*
 * Checks the helper library's INI reading, installed-product queries, registration checks,
 * assembly lookups and XML node reading against small files made as each test runs. Each test
 * instance makes its own empty folder under the system temp path and deletes it with its contents
 * on Dispose; xUnit builds a fresh instance per test, so no test sees another's files. Type
 * library samples are copied from data/coclass.tlb beside the test assembly. Product queries read
 * the registry file named by MSI_REGISTRY_FILE, which WithRegistry sets only for the length of one
 * action.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.IQ.IQTHelper;
using Xunit;

namespace Agilent.IQ.Tests
{
    /// <summary>
    /// Tests of the helper library, through the stand-ins of its Windows pieces.
    /// </summary>
    public sealed class HelperTests : IDisposable
    {
        /// <summary>
        /// Upgrade code shared by ProductA and ProductB in the registry file that WithRegistry
        /// writes.
        /// </summary>
        private const string Upgrade = "{6DAFE8FB-0FD2-4BC8-914F-6DB9F9CE40DF}";
        private const string ProductA = "{11111111-2222-3333-4444-555555555555}";
        private const string ProductB = "{AAAAAAAA-BBBB-CCCC-DDDD-EEEEEEEEEEEE}";

        /// <summary>
        /// A new GUID in N form for each instance keeps tests from sharing a folder.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "HelperTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Folder of the test assembly, which holds data/coclass.tlb and AgilentIQIQTHelper.dll.
        /// </summary>
        private readonly string bin = Path.GetDirectoryName(typeof(HelperTests).Assembly.Location);

        public HelperTests()
        {
            Directory.CreateDirectory(temp);
        }

        public void Dispose()
        {
            Directory.Delete(temp, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(temp, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Copies the same type library under any name, so a test varies only the name and
        /// extension.
        /// </summary>
        private string CopyTlb(string name)
        {
            string path = Path.Combine(temp, name);
            File.Copy(Path.Combine(bin, "data", "coclass.tlb"), path);
            return path;
        }

        /// <summary>
        /// Runs an action with MSI_REGISTRY_FILE naming a registry holding products A and B of the
        /// upgrade code and one product of another, then restores the variable.
        /// </summary>
        private void WithRegistry(Action action)
        {
            // ProductA carries a 600-character value, the middle product has another upgrade code
            // and must be left out, and ProductB gives the upgrade code in lower case, so matching
            // must ignore case.
            string registry = Write("registry.ini",
                "[" + ProductA + "]\nUpgradeCode=" + Upgrade + "\nVersionMajor=1\nInstallLocation=" + new string('x', 600) + "\n" +
                "[{99999999-2222-3333-4444-555555555555}]\nUpgradeCode={00000000-0000-0000-0000-000000000000}\n" +
                "[" + ProductB + "]\nUpgradeCode=" + Upgrade.ToLowerInvariant() + "\nVersionMajor=2\n");
            string saved = Environment.GetEnvironmentVariable("MSI_REGISTRY_FILE");
            Environment.SetEnvironmentVariable("MSI_REGISTRY_FILE", registry);
            try
            {
                action();
            }
            finally
            {
                // Restores the earlier value even when the action fails; if the variable was unset
                // before, setting null removes it again.
                Environment.SetEnvironmentVariable("MSI_REGISTRY_FILE", saved);
            }
        }

        [Fact]
        public void ReadINISection_ReturnsTrimmedValue()
        {
            // Covers a comment line, the same key in an earlier section, CRLF endings, different
            // case in section and key, and spaces around both key and value.
            string ini = Write("config.ini", "; comment\n[Other]\nName=Wrong\n[Product]\r\n  Name =  IQ Tool  \r\n");
            Assert.Equal("IQ Tool", INI.ReadINISection("product", "NAME", ini));
        }

        [Fact]
        public void ReadINISection_MissingKey_GivesNotInstalled()
        {
            string ini = Write("config.ini", "[Product]\nName=IQ Tool\n");
            // A key that is not found comes back as the text NotInstalled, not as null or an
            // exception.
            Assert.Equal("NotInstalled", INI.ReadINISection("Product", "Version", ini));
        }

        [Fact]
        public void GetRelatedProducts_ListsProductsOfUpgradeCode()
        {
            WithRegistry(() => Assert.Equal(new[] { ProductA, ProductB }, MsiMethods.GetRelatedProducts(Upgrade).ToArray()));
        }

        [Fact]
        public void GetProductProperty_ReturnsShortAndLongValues()
        {
            WithRegistry(() =>
            {
                Assert.Equal("2", MsiMethods.GetProductProperty(ProductB, "VersionMajor"));
                // The 600-character value must come back whole.
                Assert.Equal(new string('x', 600), MsiMethods.GetProductProperty(ProductA, "InstallLocation"));
            });
        }

        [Fact]
        public void GetProductProperty_UnknownProductOrProperty_Throws()
        {
            WithRegistry(() =>
            {
                // ParamName tells which argument was unknown: an unlisted product, or a property
                // that ProductA lacks.
                Assert.Equal("product", Assert.Throws<ArgumentException>(() => MsiMethods.GetProductProperty("{00000000-1111-2222-3333-444444444444}", "VersionMajor")).ParamName);
                Assert.Equal("property", Assert.Throws<ArgumentException>(() => MsiMethods.GetProductProperty(ProductA, "VersionMinor")).ParamName);
            });
        }

        [Fact]
        public void IsRegisterableFile_TypeLibraryWithCoClass_True()
        {
            // The upper-case .OCX extension is still accepted.
            Assert.True(IQTHelper.IQTHelper.IsRegisterableFile(CopyTlb("control.OCX")));
        }

        [Fact]
        public void IsRegisterableFile_DllWithoutTypeLibraryBesideTlb_True()
        {
            // A managed assembly has no type library inside; a .tlb with the same base name beside
            // it makes it registerable.
            string dll = Path.Combine(temp, "managed.dll");
            File.Copy(Path.Combine(bin, "AgilentIQIQTHelper.dll"), dll);
            CopyTlb("managed.tlb");
            Assert.True(IQTHelper.IQTHelper.IsRegisterableFile(dll));
        }

        [Fact]
        public void IsRegisterableFile_OtherExtensionOrMissingFile_False()
        {
            // The same type library content named .txt is refused, and a missing file gives false
            // instead of throwing.
            Assert.False(IQTHelper.IQTHelper.IsRegisterableFile(CopyTlb("control.txt")));
            Assert.False(IQTHelper.IQTHelper.IsRegisterableFile(Path.Combine(temp, "missing.ocx")));
        }

        [Fact]
        public void GetAssemblyPathInGAC_Assembly_GivesGacPath()
        {
            string path;
            // The result is a relative path starting at GAC_MSIL, not a full path.
            Assert.True(IQTHelper.IQTHelper.GetAssemblyPathInGAC(Path.Combine(bin, "xunit.assert.dll"), out path));
            Assert.Equal(@"GAC_MSIL\xunit.assert\2.9.3.0__8d05b1bb7a6fdb6c", path);
        }

        [Fact]
        public void GetAssemblyPathInGAC_NotAssembly_False()
        {
            string path;
            // A type library renamed to .dll is no assembly, so the lookup fails.
            Assert.False(IQTHelper.IQTHelper.GetAssemblyPathInGAC(CopyTlb("control.dll"), out path));
        }

        [Fact]
        public void GetNodeInnerText_ReturnsTextOrNull()
        {
            string xml = Write("ref.xml", "<Reference><Type>Tool</Type></Reference>");
            // A missing element and an empty name both give null.
            Assert.Equal("Tool", XmlHelper.GetNodeInnerText(xml, "Type"));
            Assert.Null(XmlHelper.GetNodeInnerText(xml, "Id"));
            Assert.Null(XmlHelper.GetNodeInnerText(xml, string.Empty));
        }
    }
}
