using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Security.Principal;
using Agilent.IQ.IQT;
using Agilent.IQ.IQTHelper;

namespace Agilent.IQ.IQTInvoker
{
    /// <summary>
    /// Entry point that ensures administrator rights, refreshes product definition files, then runs
    /// the qualification form.
    /// </summary>
    class Program
    {
        // Upgrade code for retrieving IQT installed location
        private const string IQT_UPGRADE_CODE = "{6DAFE8FB-0FD2-4BC8-914F-6DB9F9CE40DF}";

        [STAThread]
        static void Main(string[] args)
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            bool hasAdministratorRight = principal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!hasAdministratorRight)
            {
                // Only a standalone process relaunches itself. When running in another AppDomain,
                // an error is shown instead.
                if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                {
                    // start the new instance of the same process as administrator
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.UseShellExecute = true;
                    info.WorkingDirectory = Environment.CurrentDirectory;
                    info.FileName = Application.ExecutablePath;
                    // "runas" with UseShellExecute raises the elevation prompt. Declining it
                    // throws Win32Exception, which is ignored, and this instance exits either way.
                    info.Verb = "runas";
                    // Arguments are rejoined with single spaces. The -p: parsing below joins split
                    // product names back the same way.
                    info.Arguments = string.Join(" ", args);
                    try
                    {
                        Process.Start(info);
                    }
                    catch (Win32Exception)
                    {
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.NonAdmin, Properties.Resources.IQT, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                Application.ThreadException +=new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

                // Any failure while refreshing product files is ignored, and startup continues
                // with whatever files are present.
                try
                {
                    string iqtFolder = GetInstalledIqtFolder();                    
                    string currentFolder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);                    
                    
                    // Backup Products, if it is installation for the first time                    
                    if(string.IsNullOrEmpty(iqtFolder))
                    {
                        BackupExistingIqProducts(Path.GetFullPath(Path.Combine(currentFolder, @"..\IQProducts")));
                    }

                    // Backup existing product in IQT installation folder and replace products in invoker with products from installation folder                  
                    if (!string.Equals(Path.GetFullPath(Path.Combine(iqtFolder, "bin")), currentFolder, StringComparison.InvariantCultureIgnoreCase)
                        && Directory.Exists(Path.Combine(iqtFolder, "IQProducts")))
                    {
                        string iqProducts = Path.GetFullPath(Path.Combine(currentFolder, @"..\IQProducts"));
                        string backupFolder = BackupExistingIqProducts(iqProducts);
                        try
                        {
                            CopyInstalledIqProducts(Path.Combine(iqtFolder, "IQProducts"), iqProducts);
                        }
                        catch
                        {
                            // A failed copy puts the backed up products back in place of the partial copies.
                            MarkAsEditable(new DirectoryInfo(iqProducts));
                            foreach (string productFolder in Directory.GetDirectories(iqProducts))
                            {
                                Directory.Delete(productFolder, true);
                            }
                            foreach (string productFolder in Directory.GetDirectories(backupFolder))
                            {
                                Directory.Move(productFolder, Path.Combine(iqProducts, Path.GetFileName(productFolder)));
                            }
                            throw;
                        }
                    }
                }
                catch { }

                ProductQualificationForm productQualification = null;
                bool runInSilentMode = false;

                if (args != null && args.Length >= 1)
                {
                    bool showOkFiles = false;
                    bool exitApplication = false;
                    int i = 0;

                    // Matches an argument starting with -p: or one that is exactly -ok, -qt or
                    // -silent, in any case.
                    Regex argRegEx = new Regex(@"^((-p:)|(-ok$)|(-qt$)|(-silent$))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    StringBuilder productName = new StringBuilder();

                    for (i = 0; i < args.Length; i++)
                    {
                        string arg = args[i].Trim();
                        if (argRegEx.IsMatch(arg))
                        {
                            if (arg.Equals("-ok", StringComparison.InvariantCultureIgnoreCase))
                            {
                                showOkFiles = true;
                            }
                            else if (arg.Equals("-qt", StringComparison.InvariantCultureIgnoreCase))
                            {
                                exitApplication = true;
                            }
                            else if (arg.Equals("-silent", StringComparison.InvariantCultureIgnoreCase))
                            {
                                runInSilentMode = true;
                                // Silent mode implies -qt.
                                exitApplication = true;
                            }
                            else
                            {
                                //-p:AED -ok -qt
                                productName = new StringBuilder(arg.Substring(3).Trim());
                                // Following arguments that match no option join the product text
                                // with single spaces: "-p:Foo", "Bar", "-ok" gives "Foo Bar". A
                                // later -p: replaces an earlier one.
                                while (i < args.Length - 1 && !argRegEx.IsMatch(args[i + 1].Trim()))
                                {
                                    productName.Append(" ");
                                    if (++i < args.Length)
                                    {
                                        productName.Append(args[i]);
                                    }
                                }
                            }
                        }
                    }
                    try
                    {
                        Product product = Product.NewInstance(productName.ToString());

                        productQualification = new ProductQualificationForm(product, showOkFiles, exitApplication, runInSilentMode);
                    }
                    catch (ProductNotFoundException productNotFoundException)
                    {
                        Trace.WriteLine("Failed with error: " + productNotFoundException.Message);
                        // In silent mode failures are only traced. No form is created, so CleanUp
                        // runs and the process ends.
                        if (!runInSilentMode)
                        {
                            MessageBox.Show(productNotFoundException.Message, Properties.Resources.IQT, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    catch (Exception exception)
                    {
                        Trace.WriteLine("Failed with error: " + exception.Message);
                        if (!runInSilentMode)
                        {
                            MessageBox.Show(exception.Message, Properties.Resources.IQT, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
                else
                {
                    try
                    {
                        Product[] products = ProductHelper.GetInstalledProducts();
                        productQualification = new ProductQualificationForm(products);
                    }
                    catch (ProductNotFoundException)
                    {
                        // When no installed products are found, the form still opens with an empty
                        // list.
                        productQualification = new ProductQualificationForm(new Product[0]);
                    }
                }
                if (productQualification != null)
                {
                    productQualification.FormClosed += new FormClosedEventHandler(productQualification_FormClosed);

                    if (runInSilentMode)
                    {
                        // Runs a message loop with no visible main form. It ends only when the
                        // form closes or Application.Exit is called.
                        Application.Run();
                    }
                    else
                    {
                        Application.Run(productQualification);
                    }
                }
                else
                {
                    // No message loop ran, so ApplicationExit never fires and CleanUp must be
                    // called directly.
                    CleanUp();
                }
            }
        }

        private static void productQualification_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Needed because silent mode's Run() has no main form to end the loop when the form
            // closes.
            Application.Exit();
        }

        static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, e.Exception.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            Trace.WriteLine("Failed with error: " + e.Exception.Message);
            Trace.WriteLine("Failed with error: " + e.Exception.StackTrace);
            // Any unhandled UI-thread exception ends the application after being shown and traced.
            Application.Exit();
        }

        #region IQT Invoker - Backup/Update of product files

        /// <summary>
        /// Returns location of installed IQT - Current user, all user or ASD
        /// </summary>
        /// <returns>Installed location of IQT</returns>
        private static string GetInstalledIqtFolder()
        {
            byte curMajorVersion = 0;
            byte curMinorVersion = 0;
            byte maxMajorVersion = 0;
            byte maxMinorVersion = 0;
            string latestProductCode = null;

            // Returns product code for all user, current user or ASD (either 32/64 bit) and highest version if multiple product exists
            IEnumerable<string> relatedProducts = MsiMethods.GetRelatedProducts(IQT_UPGRADE_CODE);
            // Keeps the highest major.minor, and on a tie the first product seen wins.
            // Convert.ToByte throws for non-numeric values or values above 255, and Main's catch
            // absorbs that.
            foreach (string productCode in relatedProducts)
            {
                curMajorVersion = Convert.ToByte(MsiMethods.GetProductProperty(productCode, "VersionMajor"));
                curMinorVersion = Convert.ToByte(MsiMethods.GetProductProperty(productCode, "VersionMinor"));
                if (curMajorVersion > maxMajorVersion || (curMajorVersion == maxMajorVersion && curMinorVersion > maxMinorVersion))
                {
                    maxMajorVersion = curMajorVersion;
                    maxMinorVersion = curMinorVersion;
                    latestProductCode = productCode;
                }
            }

            if (latestProductCode != null)
            {
                string installLocation = MsiMethods.GetProductProperty(latestProductCode, "InstallLocation");
                if (!string.IsNullOrEmpty(installLocation))
                {
                    return installLocation;
                }
            }

            // Null when no related product is found or the chosen one reports no InstallLocation.
            return null;
        }

        /// <summary>
        /// Take back of all exists IQ Product files
        /// </summary>
        /// <param name="iqProducts">Path of installed IQ Products</param>
        /// <returns>Path of the backup folder</returns>
        private static string BackupExistingIqProducts(string iqProducts)
        {
            DirectoryInfo installedProducts = new DirectoryInfo(iqProducts);

            // Mark product files are editable for backup            
            MarkAsEditable(installedProducts);

            // Save previous backup if exist with name of precise timestamp at backup time
            DateTime currentDate = DateTime.Now;
            // "..\" puts OldIQProducts beside the products folder, so the move loop never includes
            // the backup. A second backup within the same second reuses this folder, and
            // Directory.Move throws if a product folder already exists there.
            string subDirectory = string.Format(@"..\OldIQProducts\{0}.{1}.{2}.{3}.{4}.{5}", currentDate.Year, currentDate.Month, currentDate.Day,
            currentDate.Hour, currentDate.Minute, currentDate.Second);
            subDirectory = Path.Combine(iqProducts, subDirectory);

            Directory.CreateDirectory(subDirectory);
            // Only subfolders are moved. Loose files stay in place.
            foreach (string productFolder in Directory.GetDirectories(iqProducts))
            {
                string destFolder = Path.Combine(subDirectory, Path.GetFileName(productFolder));
                // Move products to backup
                Directory.Move(productFolder, destFolder);
            }
            return subDirectory;
        }

        private static void MarkAsEditable(DirectoryInfo dirInfo)
        {
            foreach (FileSystemInfo fInfo in dirInfo.GetFileSystemInfos())
            {
                // Normal replaces every attribute, including ReadOnly, Hidden and System. A
                // subfolder is reset before its contents.
                fInfo.Attributes = FileAttributes.Normal;
                DirectoryInfo subDirInfo = fInfo as DirectoryInfo;
                if (subDirInfo != null)
                {
                    MarkAsEditable(subDirInfo);
                }
            }
        }

        private static void CopyInstalledIqProducts(string iqProducts, string destIqProducts)
        {
            foreach (string productFolder in Directory.GetDirectories(iqProducts))
            {
                // Only files directly inside each product folder are copied. Nested folders are
                // skipped, and a product folder with no files is not created. File.Copy does not
                // overwrite.
                foreach (string productFile in Directory.GetFiles(productFolder))
                {
                    string productFolderToCopy = Path.Combine(destIqProducts, Path.GetFileName(productFolder));
                    Directory.CreateDirectory(productFolderToCopy);
                    productFolderToCopy = Path.Combine(productFolderToCopy, Path.GetFileName(productFile));

                    File.Copy(productFile, productFolderToCopy);
                }
            }
        }

        #endregion 

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            CleanUp();
        }

        /// <summary>
        /// Cleans file that are created during qualification
        /// </summary>
        private static void CleanUp()
        {
            // HTML files are deleted from the parent of the application folder, not from the
            // application folder itself.
            DirectoryInfo curDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent;
            if (curDir.GetFiles() != null)
            {
                foreach (FileInfo file in curDir.GetFiles("*.html"))
                {
                    
                    // File.Delete throws on read-only files, so the flag is cleared first.
                    file.IsReadOnly = false;
                    File.Delete(Path.Combine(curDir.FullName, file.Name));
                }
            }

            // When run inside another AppDomain, the domain stored as "CallingDomain" receives
            // "IsExecutionCompleted" set to "Yes".
            if (AppDomain.CurrentDomain.GetData("CallingDomain")!= null)
            {
                AppDomain callingDomain = AppDomain.CurrentDomain.GetData("CallingDomain") as AppDomain;
                if (callingDomain != null)
                {
                    callingDomain.SetData("IsExecutionCompleted", "Yes");
                }
            }
        }
    }
}
