/*
 * Tests how products are found and qualified, going through Product and ProductHelper as the
 * program does. A product is defined either by an ini file in IQConfigFiles that lists reference
 * files, or by a folder under IQProducts holding reference XML files, one of them of type Base.
 * TestRoot.Reset runs before and after each test, so every test starts from an empty root. The run
 * tests start Product.Qualify, wait for its QualificationCompleted event and then read the report
 * files it wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Agilent.IQ.IQT;
using Agilent.IQ.IQTHelper;
using Xunit;

namespace Agilent.IQ.Tests
{
    /// <summary>
    /// Product definitions (both forms) and the qualification run, through Product as the program uses it.
    /// </summary>
    public class ProductTests : IDisposable
    {
        public ProductTests()
        {
            TestRoot.Reset();
        }

        public void Dispose()
        {
            TestRoot.Reset();
        }

        /// <summary>
        /// Writes a product in the ini form: a base file and a patch file in IQConfigFiles, and a
        /// config file naming the product and listing both under ReferenceFiles.
        /// </summary>
        private static void WriteOldProduct(string folderName, string name)
        {
            TestRoot.WriteReference(@"IQConfigFiles/" + folderName + "_Base.xml", "Base", "Old base");
            TestRoot.WriteReference(@"IQConfigFiles/" + folderName + "_Patch1.xml", "MandatoryPatch", "Old patch");
            TestRoot.Write(@"IQConfigFiles/config_" + folderName + ".ini",
                "[Product]\r\nName=" + name + "\r\n[ReferenceFiles]\r\n1=" + folderName + "_Base.xml\r\n2=" + folderName + "_Patch1.xml\r\n");
        }

        [Fact]
        public void NewInstanceReadsBothForms()
        {
            WriteOldProduct("OLD", "Old Product");
            TestRoot.WriteReference(@"IQProducts/NEW/base.xml", "Base", "New base");
            TestRoot.WriteReference(@"IQProducts/NEW/addon.xml", "AddOn", "New add-on");
            TestRoot.Write(@"IQProducts/NEW/notes.xml", "<Notes><Type>Readme</Type></Notes>");

            Product oldProduct = Product.NewInstance("OLD");
            Assert.Equal("Old Product", oldProduct.Name);
            // An ini-defined product still keeps its reports under IQProducts, in a Reports folder
            // named by its folder name.
            Assert.Equal(Path.Combine(TestRoot.Path, "IQProducts", "OLD", "Reports"), oldProduct.ReportFolder);
            // An old product reads its reference files when it is qualified.
            var oldReferences = ProductHelper.GetReferenceFiles(Path.Combine(TestRoot.Path, "IQConfigFiles", "config_OLD.ini"), true);
            // Types follow the numbered keys, and FileName comes back as a full path into
            // IQConfigFiles.
            Assert.Equal(new[] { ReferenceFileType.Base, ReferenceFileType.MandatoryPatch }, oldReferences.Select(r => r.FileType).ToArray());
            Assert.Equal(Path.Combine(TestRoot.Path, "IQConfigFiles", "OLD_Patch1.xml"), oldReferences[1].FileName);

            Product newProduct = Product.NewInstance("NEW");
            // A folder product is named after its folder.
            Assert.Equal("NEW", newProduct.Name);
            Assert.Equal(Path.Combine(TestRoot.Path, "IQProducts", "NEW", "Reports"), newProduct.ReportFolder);
            // notes.xml has a type that is no reference type and is left out, so only the add-on
            // and the base remain.
            Assert.Equal(new[] { ReferenceFileType.AddOn, ReferenceFileType.Base }, newProduct.ReferenceFiles.Select(r => r.FileType).ToArray());
            Assert.Equal("ID-AddOn", newProduct.ReferenceFiles[0].Id);
            Assert.Equal("New add-on", newProduct.ReferenceFiles[0].Description);
        }

        [Fact]
        public void NewInstanceThrowsProductNotFound()
        {
            // Each message is a resource prefix followed by the product name, for a missing
            // folder, a folder without a Base file and a config file without a Product section.
            Assert.Equal(IQT.Properties.Resources.MissingProductDir + "NONE",
                Assert.Throws<ProductNotFoundException>(() => Product.NewInstance("NONE")).Message);

            TestRoot.WriteReference(@"IQProducts/PATCHONLY/patch.xml", "MandatoryPatch", "Patch");
            Assert.Equal(IQT.Properties.Resources.MissingProductBaseRefFile + "PATCHONLY",
                Assert.Throws<ProductNotFoundException>(() => Product.NewInstance("PATCHONLY")).Message);

            string config = TestRoot.Write(@"IQConfigFiles/config_EMPTY.ini", "[Other]\r\nName=x\r\n");
            // Here the name comes from the config file's name, config_EMPTY.ini.
            Assert.Equal(IQT.Properties.Resources.MissingProductInConfig + "EMPTY",
                Assert.Throws<ProductNotFoundException>(() => Product.NewInstanceFromConfig(config)).Message);
        }

        [Fact]
        public void GetInstalledProductsListsBothFormsOrThrows()
        {
            // With no products at all the listing throws instead of returning an empty list.
            Assert.Throws<ProductNotFoundException>(() => ProductHelper.GetInstalledProducts());

            WriteOldProduct("OLD", "Old Product");
            // OLD exists in both forms; the config form wins, so it is listed once, as Old
            // Product.
            TestRoot.WriteReference(@"IQProducts/OLD/base.xml", "Base", "Shadowed by the config file");
            TestRoot.WriteReference(@"IQProducts/NEW/base.xml", "Base", "New base");
            // A folder without a Base file is skipped without failing the listing.
            TestRoot.WriteReference(@"IQProducts/PATCHONLY/patch.xml", "AddOn", "No base");

            Assert.Equal(new[] { "Old Product", "NEW" }, ProductHelper.GetInstalledProducts().Select(p => p.Name));
        }

        /// <summary>
        /// Qualifies a product and waits for its completion.
        /// </summary>
        private static IQCompeletionEventArgs Qualify(Product product, bool showOkFiles, bool abort)
        {
            // The handler is attached before Qualify, so a fast completion is not missed; result
            // is read only after the wait returns, and a run still going after 60 seconds fails
            // the test.
            IQCompeletionEventArgs result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                product.QualificationCompleted += (sender, e) => { result = e; done.Set(); };
                product.Qualify(showOkFiles);
                if (abort)
                {
                    // Aborting right after the start reaches the run while it is still working.
                    product.AbortQualification();
                }
                Assert.True(done.WaitOne(60000));
            }
            return result;
        }

        private static string Checksum(string relativePath)
        {
            return IQTHelper.IQTHelper.CalculateFileChecksum(Path.Combine(TestRoot.Path, relativePath));
        }

        [Fact]
        public void PassingRunWritesReportsAndListsOkFilesOnRequest()
        {
            TestRoot.Write(@"IQProducts/data/good.txt", "good file");
            // The stored checksum is lower-cased, and the run must still count the file as
            // matching.
            TestRoot.WriteReference(@"IQProducts/P/base.xml", "Base", "Pass base", "IQProducts/data/good.txt", Checksum(@"IQProducts/data/good.txt").ToLowerInvariant());
            Product product = Product.NewInstance("P");

            Assert.Equal(CompletionStatus.Pass, Qualify(product, true, false).Status);
            // The report lies in ReportFolder under a name starting with IQReport_, and the PDF
            // shares that name with a .pdf extension.
            Assert.StartsWith(Path.Combine(product.ReportFolder, "IQReport_"), product.ReportLocation);
            Assert.Contains("good.txt", File.ReadAllText(product.ReportLocation));
            Assert.True(File.Exists(product.PdfReportName));
            Assert.Equal(Path.ChangeExtension(product.ReportLocation, ".pdf"), product.PdfReportName);

            // A full second separates the two runs; with showOkFiles false the second report must
            // no longer list good.txt.
            Thread.Sleep(1000);
            Assert.Equal(CompletionStatus.Pass, Qualify(product, false, false).Status);
            Assert.DoesNotContain("good.txt", File.ReadAllText(product.ReportLocation));
            // Neither run leaves an .html file at the top of the test root.
            Assert.Empty(Directory.GetFiles(TestRoot.Path, "*.html"));
        }

        [Fact]
        public void FailingRunReportsChangedAndMissingFiles()
        {
            TestRoot.Write(@"IQProducts/data/changed.txt", "changed file");
            // One file whose stored value is wrong, and one that does not exist.
            TestRoot.WriteReference(@"IQProducts/F/base.xml", "Base", "Fail base", "IQProducts/data/changed.txt", "FFFF", "IQProducts/data/missing.txt", "1234");
            Product product = Product.NewInstance("F");

            Assert.Equal(CompletionStatus.Fail, Qualify(product, false, false).Status);
            string report = File.ReadAllText(product.ReportLocation);
            // Each row holds the name, the stored checksum, the checksum found (empty for a
            // missing file), then the status.
            Assert.Contains("changed.txt</td><td>FFFF</td><td>" + Checksum(@"IQProducts/data/changed.txt") + "</td><td>Changed", report);
            Assert.Contains("missing.txt</td><td>1234</td><td></td><td>Missing", report);
        }

        [Fact]
        public void AbortedRunLeavesNoReport()
        {
            // A 4,000,000-byte file listed twice gives the run work to do when the abort arrives.
            TestRoot.Write(@"IQProducts/data/big.bin", new string('x', 4000000));
            TestRoot.WriteReference(@"IQProducts/A/base.xml", "Base", "Abort base", "IQProducts/data/big.bin", "0", "IQProducts/data/big.bin", "0");
            Product product = Product.NewInstance("A");

            Assert.Equal(CompletionStatus.UserAborted, Qualify(product, false, true).Status);
            // An aborted run writes no report and leaves no .html file behind.
            Assert.False(File.Exists(product.ReportLocation));
            Assert.Empty(Directory.GetFiles(TestRoot.Path, "*.html"));
        }

        [Fact]
        public void ReferenceFileThatIsNoXmlStopsTheRun()
        {
            string reference = TestRoot.WriteReference(@"IQProducts/E/base.xml", "Base", "Error base");
            Product product = Product.NewInstance("E");
            // The file is broken only after NewInstance has read it, so the fault shows up during
            // the run.
            File.WriteAllText(reference, "not xml");

            IQCompeletionEventArgs result = Qualify(product, false, false);
            // A run that cannot read its reference file ends with status None and a message, not
            // with an exception.
            Assert.Equal(CompletionStatus.None, result.Status);
            Assert.False(string.IsNullOrEmpty(result.Message));
        }

        [Fact]
        public void ChecksumLeavesOutCarriageReturnsOnRequest()
        {
            byte[] withReturns = Encoding.ASCII.GetBytes("line\r\nline\r\n");
            byte[] withoutReturns = Encoding.ASCII.GetBytes("line\nline\n");
            string plain = IQTHelper.IQTHelper.CalculateChecksum(new MemoryStream(withoutReturns), false);

            // With true, carriage returns are left out, so CRLF text gives the same checksum as LF
            // text; with false they count. The value is one to four upper-case hex digits.
            Assert.Equal(plain, IQTHelper.IQTHelper.CalculateChecksum(new MemoryStream(withReturns), true));
            Assert.NotEqual(plain, IQTHelper.IQTHelper.CalculateChecksum(new MemoryStream(withReturns), false));
            Assert.Matches("^[0-9A-F]{1,4}$", plain);
        }
    }
}
