/*
 * Drives the qualification windows in this process against TestRoot, which is reset before every
 * test. Products are written as base.xml references and loaded with Product.NewInstance. Window
 * tests run on a separate STA thread and poll with DoEvents while rows change type from
 * ProductToQualify to ProductQualification to ProductQualified. Each test waits for its runs to
 * end, because the next test resets the same tree.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Agilent.IQ.IQT;
using Agilent.IQ.IQTInvoker;
using Xunit;

namespace Agilent.IQ.Tests
{
    public class WindowTests
    {
        public WindowTests()
        {
            // xUnit makes a new instance for every test, so each test starts with an empty
            // TestRoot.
            TestRoot.Reset();
        }

        private static Product WriteProduct(string name)
        {
            // The reference points at the built AgilentIQIQT.dll, so the run has a real file to
            // check.
            TestRoot.WriteReference("IQProducts/" + name + "/base.xml", "Base", name + " base", "bin/AgilentIQIQT.dll", "0000");
            return Product.NewInstance(name);
        }

        // Runs a window on its own STA thread, which pumps messages with DoEvents. Mono posts every
        // WindowsFormsSynchronizationContext callback to the thread that first used that class (maybe
        // another test's), so it is not installed here: the runs then report on pool threads and the
        // rows Invoke onto this thread.
        private static void OnSta(Action action)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                // AutoInstall is a static setting, so it is set back in finally to leave the
                // default for other threads.
                WindowsFormsSynchronizationContext.AutoInstall = false;
                try { action(); }
                catch (Exception e) { error = e; }
                finally { WindowsFormsSynchronizationContext.AutoInstall = true; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits at most two minutes. A failure on the window thread is rethrown here, wrapped,
            // so xUnit reports it.
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "window thread timed out");
            if (error != null)
            {
                throw new Exception("window thread failed", error);
            }
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls and returns the first match of type T, or null when
            // there is none.
            return parent.Controls.Find(name, true).OfType<T>().FirstOrDefault();
        }

        private static Control[] Rows(Form form)
        {
            // A row is the first child of each Panel in the flow layout. The exact type check
            // skips other panel types in the layout.
            return Find<FlowLayoutPanel>(form, "flowLayoutPanel1").Controls.Cast<Control>()
                .Where(c => c.GetType() == typeof(Panel)).Select(p => p.Controls[0]).ToArray();
        }

        [Fact]
        public void MainWindowListsSelectsAllAndQualifiesSelected()
        {
            Product[] products = { WriteProduct("Alpha"), WriteProduct("Beta") };
            OnSta(() =>
            {
                using (ProductQualificationForm form = new ProductQualificationForm(products))
                {
                    // The title ends with a version formatted as A.nn.nn.nnn.
                    Assert.Matches(@" A\.\d\d\.\d\d\.\d\d\d$", form.Text);
                    ((ToolStripButton)Find<ToolStrip>(form, "toolStrip1").Items["openInBrowser"]).Checked = false;
                    form.Show();

                    Control[] rows = Rows(form);
                    Assert.Equal(new[] { "Alpha", "Beta" }, rows.Select(r => r.Name));
                    Assert.All(rows, r => Assert.IsType<ProductToQualify>(r));
                    Assert.Equal("Alpha", Find<CheckBox>(rows[0], "chkProductName").Text);
                    Assert.NotNull(Find<Button>(rows[0], "btnQualify"));
                    Assert.NotNull(Find<PictureBox>(rows[0], "imgReports"));

                    // Checking Select All marks every row as selected.
                    Find<CheckBox>(form, "chkSelectAll").Checked = true;
                    Assert.All(rows, r => Assert.True(((ProductToQualify)r).Selected));

                    // Clicking Qualify Selected replaces every row with a ProductQualification
                    // row.
                    Find<Button>(form, "btnQualifySel").PerformClick();
                    Assert.All(Rows(form), r => Assert.IsType<ProductQualification>(r));

                    // Let the runs finish before the test root is reset again.
                    DateTime end = DateTime.Now.AddMinutes(1);
                    // Polls for up to one minute. On timeout the loop only stops, and the
                    // assertion after it fails.
                    while (!Rows(form).All(r => r is ProductQualified) && DateTime.Now < end)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                    Assert.All(Rows(form), r => Assert.IsType<ProductQualified>(r));
                }
            });
        }

        [Fact]
        public void DisposedQualificationRowTakesNoEventsOfItsRun()
        {
            // A 4,000,000-character file makes the run last long enough for its row to be disposed
            // before the run ends.
            TestRoot.Write("IQProducts/data/big.bin", new string('x', 4000000));
            // The reference lists the big file twice, which makes the run longer still.
            TestRoot.WriteReference("IQProducts/Delta/base.xml", "Base", "Delta base", "IQProducts/data/big.bin", "0", "IQProducts/data/big.bin", "0");
            Product product = Product.NewInstance("Delta");
            OnSta(() =>
            {
                // Creating the row starts the run, and the row is disposed at once while that run
                // is still going.
                new ProductQualification(product, false).Dispose();
                // With nobody to tell, the run's completion leaves the working report where it is.
                string report = product.ReportLocation;
                DateTime end = DateTime.Now.AddMinutes(1);
                // Waits until the working report exists and has content, then allows one more
                // second for the run's completion to fire.
                while (!(File.Exists(report) && new FileInfo(report).Length > 0) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Thread.Sleep(1000);
                Application.DoEvents();
                Assert.Equal(report, product.ReportLocation);
                // The report folder was never created, so no report was moved into it.
                Assert.False(Directory.Exists(product.ReportFolder));
            });
        }

        [Fact]
        public void QualifiedRowShowsPdfLinkOnlyWhenThereIsAPdf()
        {
            Product product = WriteProduct("Gamma");
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Subscribing before Qualify means the completion event cannot be missed.
                product.QualificationCompleted += (s, e) => done.Set();
                // Runs without any window, on the test thread.
                product.Qualify(false);
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            }
            // The run produced a PDF, so the first row should offer the PDF link.
            Assert.True(File.Exists(product.PdfReportName));

            using (ProductQualified row = new ProductQualified(product, true))
            {
                Assert.Equal("Gamma", Find<CheckBox>(row, "chkProductName").Text);
                Assert.NotNull(Find<LinkLabel>(row, "_htmlReport"));
                Assert.NotNull(Find<LinkLabel>(row, "_pdfLink"));
            }

            // With the PDF gone, a new row keeps the html link but creates no PDF link.
            File.Delete(product.PdfReportName);
            using (ProductQualified row = new ProductQualified(product, true))
            {
                Assert.NotNull(Find<LinkLabel>(row, "_htmlReport"));
                Assert.Null(Find<LinkLabel>(row, "_pdfLink"));
            }
        }
    }
}
