using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using Agilent.IQ.IQTHelper;
using Agilent.IQ.IQT.Properties;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.IQ.IQT
{
    /// <summary>
    /// This class is used to call IQTcore for running the actual qualification, get reference and IQ-XML files.
    /// </summary>
    public class Product
    {          
        internal enum ProductType
        {
            /// <summary>
            /// Old product format with all IQ-Xmls and Reference data in a configuration file.
            /// </summary>
            Old, 

            /// <summary>
            ///  New product format with all IQ-Xmls and Reference data in the directory
            /// </summary>
            New

        }

        string pName;
        /// <summary>
        /// Name of the product used in Reports
        /// </summary>
        public string Name
        {
            get { return pName; }
        }

        /// <summary>
        /// Path of configuration file / Path of the product directory
        /// </summary>
        string pFile;
        string reportLocation;
        /// <summary>
        /// Path of the HTML report which will be generated. 
        /// </summary>
        public string ReportLocation
        {
            get { return reportLocation; }            
        }

        private string _pdfReportName;
        /// <summary>
        /// Name of the PDF report 
        /// </summary>
        public string PdfReportName
        {
            
            get
            {                
                return _pdfReportName;
            }
            private set
            {
                _pdfReportName = value;
            }
        }

        /// <summary>
        /// Path of the directory in which the html report will be copied at the end of the qualification run. 
        /// </summary>
        string reportFolder;
        public string ReportFolder
        {
            get { return reportFolder; }
        }

        /// <summary>
        /// Reference files of the product.
        /// </summary>
        List<ReferenceFile> refFiles = new List<ReferenceFile>();
        internal List<ReferenceFile> ReferenceFiles
        {
            get
            {
                return refFiles;
            }
        }

        /// <summary>
        /// Type of the Product. Old or New
        /// </summary>
        internal ProductType type;
        /// <summary>
        /// IQTCore object
        /// </summary>
        private IQTCoreInvoker qualObject;

        /// <summary>
        /// Constructor. Needs productfile (which can be product config file or the produt directory) and the Product name (used for reports.)
        /// </summary>
        private Product(string productFile, string productName)
        {            
            pFile = productFile;
            pName = productName;            
        }

        /// <summary>
        /// Create a new product instance based on the string supplied.
        /// </summary>
        /// <param name="product">Product Name / Folder Name to identify the product</param>
        /// <returns>A "new" Product object which can be used for qualification.</returns>
        public static Product NewInstance(string product)
        {
            //Base path for all product folders.
            string basePath = ProductHelper.AppBasePath;

            //Path for the supplied product's possible config file.
            string productConfigPath = Path.Combine(basePath, "IQConfigFiles");
            // For product "X" this looks for IQConfigFiles\config_X.ini under the application base
            // path. A config file takes precedence over a product folder with the same name.
            productConfigPath = Path.Combine(productConfigPath, "config_" + product + ".ini");

            //Try to create an "old type" product from the config file and return the object.
            Product p = null;
            try
            {
                p = NewInstanceFromConfig(productConfigPath);
            }
            catch(ProductNotFoundException ex)
            {
                Trace.WriteLine(ex.Message);
            }

            //If no product object is created from the above segment, try to find the product folder and pass it to ProductObject. 
            if (p == null)
            {
                string productDirPath = Path.Combine(basePath, "IQProducts");
                productDirPath = Path.Combine(productDirPath, product);

                if (Directory.Exists(productDirPath))
                {
                    try
                    {
                        p = NewInstanceFromFolder(productDirPath);
                    }
                    catch (ProductNotFoundException ex)
                    {
                        Trace.WriteLine(ex.Message);                        
                        // The inner message is replaced, and the exception always reports a
                        // missing base reference file for this product name.
                        throw new ProductNotFoundException(product, Resources.MissingProductBaseRefFile);
                    }
                }
                else
                {                    
                    throw new ProductNotFoundException(product, Resources.MissingProductDir);
                }
            }

            // This is never null. Every failing path above throws.
            return p;
        }

        /// <summary>
        /// Create a new product instance assuming the product config file "productConfigFile" is an old product.
        /// </summary>
        /// <param name="productConfigFile">Path to a product config file e.g. config_E5062A_SP.ini</param>
        internal static Product NewInstanceFromConfig(string productConfigFile)
        {
            Product pObj = null;            
            string foundProductName;

            // foundProductName comes from the config lookup and can differ from the name the
            // caller passed in. It becomes Name and is used in report file names.
            if (ProductHelper.ProductInstalled(productConfigFile, out foundProductName))
            {                
                pObj = new Product(productConfigFile, foundProductName);                
                pObj.type = ProductType.Old;
                pObj.reportFolder = Product.GetReportsFolder(pObj);
            }            
            else
            {                
                throw new ProductNotFoundException(ProductHelper.GetFolderNameBasedOnConfig(productConfigFile), Resources.MissingProductInConfig);
            }

            return pObj;
        }

        /// <summary>
        /// Create a new product instance based on "productFolder" assuming this folder is a folder of type new and containes all necessary IQ-Xml and reference files.
        /// </summary>
        internal static Product NewInstanceFromFolder(string productFolder)
        {
            Product pObj = null;

            // A folder is accepted as a product only if at least one of its reference files has
            // type Base. The whole list is kept, not only the Base files.
            List<ReferenceFile> refFilesPresent = ProductHelper.GetReferenceFiles(productFolder, false);

            foreach (ReferenceFile file in refFilesPresent)
            {
                if (file.FileType == ReferenceFileType.Base)
                {
                    // For the folder form, the product name is the last path segment of the
                    // folder.
                    pObj = new Product(productFolder, Path.GetFileName(productFolder));
                    pObj.refFiles = refFilesPresent;
                    pObj.type = ProductType.New;
                    pObj.reportFolder = Product.GetReportsFolder(pObj);
                    break;
                }
            }

            if (pObj == null)
            {
                throw new ProductNotFoundException(productFolder, Resources.MissingProductBaseRefFile);
            }

            return pObj;
        }

        /// <summary>
        /// Returns the reports folder path based on the product object
        /// </summary>
        internal static string GetReportsFolder(Product pObj)
        {
            if (pObj != null)
            {                
                string reportFolder = Path.Combine(ProductHelper.AppBasePath, "IQProducts");

                if (pObj.type == ProductType.Old)
                {
                    // An old product keeps its reports under the folder named after its config
                    // file, not under the product name read from the config.
                    reportFolder = Path.Combine(reportFolder, ProductHelper.GetFolderNameBasedOnConfig(pObj.pFile));
                }
                else
                {
                    reportFolder = Path.Combine(reportFolder, pObj.pName);
                }
                
                reportFolder = Path.Combine(reportFolder, "Reports");

                return reportFolder;
            }
            else
            {
                return string.Empty;
            }            
        }
        
        /// <summary>
        /// Fires when progress percentage for selected product is changed
        /// </summary>      
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value")]
        public event EventHandler<IQProgressEventArgs> QualificationProgressChanged
        {
            add
            {
                // Only one subscriber is ever kept: a later add replaces the earlier handler
                // instead of chaining it.
                QualProgChanged = value;
            }
            remove
            {
                // Remove ignores which handler is passed and always clears the single stored
                // subscriber.
                QualProgChanged = null;
            }
        }

        /// <summary>
        /// Fires when the product qualification is completed.
        /// </summary>      
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value")]
        public event EventHandler<IQCompeletionEventArgs> QualificationCompleted
        {
            add
            {
                // As with progress, a new subscription replaces any earlier completion handler, so
                // only the last caller to subscribe is notified.
                QualCompleted = value;
            }
            remove
            {
                // Any remove clears the completion subscriber, whatever handler is passed.
                QualCompleted = null;
            }
        }

        /// <summary>
        /// Internal event to track progress changed event from IQTCore
        /// </summary>
        private event EventHandler<IQProgressEventArgs> QualProgChanged;

        /// <summary>
        /// Internal event to track qualification completed event from IQTCore
        /// </summary>
        private event EventHandler<IQCompeletionEventArgs> QualCompleted;        


        /// <summary>
        /// Starts running the product instance code in IQTCore
        /// </summary>
        /// <returns>true if process is started, false otherwise</returns>
        public bool Qualify(bool showOkFiles)
        {
           // Old products build their reference list on every run. New products reuse the list
           // captured when the instance was created.
           if (type == ProductType.Old)
            {
                refFiles = ProductHelper.GetReferenceFiles(pFile, true);
            }

            string datetime = DateTime.UtcNow.ToString("yyyy.MM.dd.HH.mm.ss");
            // The working report goes into the application base path and is stamped to the second
            // in UTC. Two runs of the same product in the same second therefore share one path.
            reportLocation = Path.Combine(ProductHelper.AppBasePath, pName + "_" + datetime + ".html");
            
            // A new invoker is made for each run. The previous invoker's handlers are detached,
            // so a late event of an earlier run does not reach this one.
            if (qualObject != null)
            {
                qualObject.ProgressChangedEvent -= new ProgressChangedEventHandler(qualObject_ProgressChangedEvent);
                qualObject.IQTQualificationCompletedEvent -= new EventHandler<IQTQualificationCompletedEventArgs>(qualObject_IQTQualificationCompleted);
            }
            qualObject = new IQTCoreInvoker(this, showOkFiles);
            qualObject.ProgressChangedEvent += new ProgressChangedEventHandler(qualObject_ProgressChangedEvent);           
            qualObject.IQTQualificationCompletedEvent += new EventHandler<IQTQualificationCompletedEventArgs>(qualObject_IQTQualificationCompleted);

            qualObject.QualifyProductAsync();

            return true;
        }

        /// <summary>
        /// Aborts the qualification of the product if it is already running.
        /// </summary>
        public void AbortQualification()
        {
            // This throws if Qualify has never been called, because qualObject is still null.
            qualObject.CancelQualification();
        }

        void qualObject_ProgressChangedEvent(System.ComponentModel.ProgressChangedEventArgs e)
        {
            IQTInvokerProgressChangedEventArgs invokerArgs = e as IQTInvokerProgressChangedEventArgs;
            // The check tests e, not the cast result. A progress argument of a different type
            // makes invokerArgs null, and the next line then throws.
            if (e != null && this.QualProgChanged != null)
            {
                IQProgressEventArgs prgEventArgs = new IQProgressEventArgs(invokerArgs.ProgressPercentage, invokerArgs.QualificationStatus);
                QualProgChanged(this, prgEventArgs);
            }
        }

        /// <summary>
        /// Event raised when qualification process is completed in the IQTCoreInvoker object.
        /// </summary>
        void qualObject_IQTQualificationCompleted(object sender, IQTQualificationCompletedEventArgs e)
        {
            // With no completion subscriber nothing happens here. The HTML report stays at its
            // timestamped path under the application base path, and no PDF is made.
            if (this.QualCompleted != null && e != null)
            {
                CompletionStatus status = CompletionStatus.None;           

                // Add a Date time stamp to report located in the invoking application directory.
                if (!Directory.Exists(reportFolder))
                {
                    // Directory is not there create it
                    Directory.CreateDirectory(reportFolder);
                }
                
                // The UTC timestamp is taken again at completion, so this name usually differs
                // from the one used when the run started. For example, a run ending at 09:05:03
                // UTC on 3 March 2024 produces IQReport_2024.03.03.09.05.03.html.
                string destFile = Path.Combine(reportFolder, "IQReport_" + DateTime.UtcNow.ToString("yyyy.MM.dd.HH.mm.ss") + ".html");

                // Check if report file exist in folder
                if (File.Exists(reportLocation))
                {                


                    // Move the report to the new location with datetime stamp 
                    FileInfo finfo = new FileInfo(reportLocation);
                    // An empty report is deleted instead of moved.
                    if (finfo.Length == 0)
                    {
                        // User possibly aborted qualification before report file was created which causes report file size to be zero.  Let us delete it and continue
                        File.Delete(reportLocation);
                    }
                    else
                    {
                        File.Move(reportLocation, destFile);
                    }
                }
                // The report location becomes the moved report, or null when no report was moved there
                reportLocation = File.Exists(destFile) ? destFile : null;
                

                // The PDF sits beside the moved HTML file, with the same name and a .pdf
                // extension. Without an HTML report there is no PDF.
                PdfReportName = null;
                if (reportLocation != null)
                {
                    PdfReportName = Path.ChangeExtension(destFile, ".pdf");

                    ConvertHtmlToPdf();
                }
                
                // Cancellation takes priority over any status reported by the run. A NONE status
                // leaves the result as CompletionStatus.None.
                if (e.Cancelled)
                {
                    status = CompletionStatus.UserAborted;
                }
                else if (e.IQTQualificationStatus != QualificationStatus.NONE)
                {
                    // The parse matches by name and ignores case, so each QualificationStatus
                    // value other than NONE must have a CompletionStatus member of the same name.
                    // PASSWITHEXCEPTION, for example, becomes PassWithException.
                    status = (CompletionStatus)Enum.Parse(typeof(CompletionStatus), e.IQTQualificationStatus.ToString(), true);
                }
                string exceptionMessage = string.Empty;
                if (e.Error != null)
                {
                    exceptionMessage = e.Error.Message;
                }

                IQCompeletionEventArgs completionEventArgs = new IQCompeletionEventArgs(status, exceptionMessage);
                QualCompleted(this, completionEventArgs);
            }
        }

        /// <summary>
        /// Convert HTML report file to PDF report file
        /// </summary>       
        private void ConvertHtmlToPdf()
        {
            try
            {
                string args = string.Format("--disable-external-links --disable-internal-links \"{0}\" \"{1}\"", this.ReportLocation, this.PdfReportName);

                ProcessStartInfo info = new ProcessStartInfo("wkhtmltopdf", args);

                info.UseShellExecute = false;
                info.RedirectStandardError = true;
                info.RedirectStandardOutput = true;
                info.CreateNoWindow = true;

                using (Process p = Process.Start(info))
                {
                    // The converter's output is read and dropped, so full pipes cannot block it.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    // The wait is 15000 ms. If it times out, the PDF name is cleared and the
                    // converter process is killed.
                    if (!p.WaitForExit(15000))
                    {
                        this.PdfReportName = null;
                        p.Kill();
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                this.PdfReportName = null;
            }
        }
    }

    /// <summary>
    /// User defined exception to detect product not found scenarios.
    /// </summary>
    [Serializable]
    public class ProductNotFoundException : Exception
    {
        /// <summary>
        /// Overriden constructor to pass custom error message for the product
        /// </summary>
        public ProductNotFoundException(string productName, string message)
            : base(message + productName)
        { }

        /// <summary>
        /// Overriden constructor to pass custom error message
        /// </summary>
        public ProductNotFoundException(string message)
            : base(message)
        { }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ProductNotFoundException()
        { }

        /// <summary>
        /// The first argument is used as the message as it stands. The two-string constructor above
        /// appends the product name instead.
        /// </summary>
        public ProductNotFoundException(string message, Exception ex)
            : base(message, ex) { }

        protected ProductNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// This class inherits from EventArgs and will hold the information needed to understand the
    /// Progress change of the Qualification firing by Product.
    /// </summary>
    public class IQProgressEventArgs : EventArgs
    {
        int percentComplete;
        string completeMessage;

        internal IQProgressEventArgs(int completedPercent, string completionMessage)
        {
            this.percentComplete = completedPercent;
            this.completeMessage = completionMessage;
        }

        /// <summary>
        /// Percent complete that will be sent to reporting application
        /// </summary>
        public int PercentComplete
        {
            get { return percentComplete; }
        }

        /// <summary>
        /// Message conveys the subgroup qual progress complete to reporting application
        /// </summary>
        public string Message
        {
            get { return completeMessage; }
        }
    }

    /// <summary>
    /// This class inherits from EventArgs and holds the information needed for completion of qualification progress
    /// </summary>
    public class IQCompeletionEventArgs : EventArgs
    {
        CompletionStatus status;
        string completeMessage;

        /// <summary>
        /// Constructor for completion event args
        /// </summary>
        public IQCompeletionEventArgs(CompletionStatus completionStatus, string completionMessage)
        {
            status = completionStatus;
            completeMessage = completionMessage;
        }

        /// <summary>
        /// Completion status to indicate reporting application, whether qual completed successfully or failed or aborted on failure
        /// </summary>
        public CompletionStatus Status
        {
            get { return status; }
        }

        /// <summary>
        /// Completion message string when qualification status is failed.
        /// This string conveys the failure information to reporting applicaiton
        /// </summary>
        public string Message
        {
            get { return completeMessage; }
        }
    }

}
