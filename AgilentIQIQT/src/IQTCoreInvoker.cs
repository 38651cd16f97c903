using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Agilent.IQ.IQTHelper;

namespace Agilent.IQ.IQT
{
    /// <summary>
    /// Runs the qualification of a product on a background worker: checks every file that the product's reference
    /// files list against its expected checksum and writes the HTML report.
    /// </summary>
    internal class IQTCoreInvoker
    {
        /// <summary>
        /// Progress message that tells the caller that cancel is no longer possible.
        /// </summary>
        private const string ReportingStarted = "ID007";

        private Product product;
        private bool showOkFiles;
        private BackgroundWorker worker;

        /// <summary>
        /// The report of this run: the product's ReportLocation when the run started.
        /// </summary>
        private string reportLocation;

        /// <summary>
        /// Fires after each checked file, and once with "ID007" when the report is written.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChangedEvent;

        /// <summary>
        /// Fires when the run is completed, cancelled or stopped by an exception.
        /// </summary>
        public event EventHandler<IQTQualificationCompletedEventArgs> IQTQualificationCompletedEvent;

        /// <summary>
        /// Constructor. showOkFiles decides whether passed files are listed in the report.
        /// </summary>
        public IQTCoreInvoker(Product product, bool showOkFiles)
        {
            this.product = product;
            this.showOkFiles = showOkFiles;
        }

        /// <summary>
        /// Creates the empty report and starts the run; the events arrive on the calling thread's context.
        /// </summary>
        public void QualifyProductAsync()
        {
            reportLocation = product.ReportLocation;
            File.WriteAllText(reportLocation, string.Empty);
            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(worker_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Asks the run to stop before its next file.
        /// </summary>
        public void CancelQualification()
        {
            worker.CancelAsync();
        }

        /// <summary>
        /// One file to check and what was found.
        /// </summary>
        private class FileCheck
        {
            public string Path;
            public string Expected;
            public string Found = string.Empty;
            public string Result;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<ReferenceFile> groups = product.ReferenceFiles;
            List<List<FileCheck>> checks = new List<List<FileCheck>>();
            int total = 0;
            foreach (ReferenceFile group in groups)
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(group.FileName);
                List<FileCheck> groupChecks = new List<FileCheck>();
                foreach (XmlElement file in document.DocumentElement.SelectNodes("File"))
                {
                    FileCheck check = new FileCheck();
                    check.Path = file.GetAttribute("Path");
                    check.Expected = file.GetAttribute("Checksum");
                    groupChecks.Add(check);
                }
                checks.Add(groupChecks);
                total += groupChecks.Count;
            }

            bool allOk = true;
            int done = 0;
            for (int i = 0; i < groups.Count; i++)
            {
                string message = GroupName(groups[i]);
                foreach (FileCheck check in checks[i])
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    string path = Environment.ExpandEnvironmentVariables(check.Path);
                    if (!Path.IsPathRooted(path))
                    {
                        path = Path.Combine(ProductHelper.AppBasePath, path);
                    }

                    if (!File.Exists(path))
                    {
                        check.Result = "Missing";
                    }
                    else
                    {
                        check.Found = IQTHelper.IQTHelper.CalculateFileChecksum(path);
                        check.Result = string.Equals(check.Found, check.Expected, StringComparison.OrdinalIgnoreCase) ? "OK" : "Changed";
                    }
                    allOk &= check.Result == "OK";
                    worker.ReportProgress(++done * 100 / total, message);
                }
            }

            worker.ReportProgress(100, ReportingStarted);
            QualificationStatus status = allOk ? QualificationStatus.PASS : QualificationStatus.FAIL;
            WriteReport(groups, checks, status);
            e.Result = status;
        }

        /// <summary>
        /// Writes the HTML report to the run's report location.
        /// </summary>
        private void WriteReport(List<ReferenceFile> groups, List<List<FileCheck>> checks, QualificationStatus status)
        {
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}</title></head><body>", Encode(product.Name));
            html.AppendFormat("<h1>Installation Qualification: {0}</h1>", Encode(product.Name));
            html.AppendFormat("<p>Date: {0}<br>Computer: {1}<br>User: {2}<br>Result: <b>{3}</b></p>",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Encode(Environment.MachineName), Encode(Environment.UserName), status);
            for (int i = 0; i < groups.Count; i++)
            {
                html.AppendFormat("<h2>{0} {1}: {2}</h2>", groups[i].FileType, Encode(groups[i].Id), Encode(GroupName(groups[i])));
                html.Append("<table border=\"1\"><tr><th>File</th><th>Expected checksum</th><th>Found checksum</th><th>Result</th></tr>");
                foreach (FileCheck check in checks[i])
                {
                    if (showOkFiles || check.Result != "OK")
                    {
                        html.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>",
                            Encode(check.Path), Encode(check.Expected), Encode(check.Found), check.Result);
                    }
                }
                html.Append("</table>");
            }
            html.Append("</body></html>");
            File.WriteAllText(reportLocation, html.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The description of a test group, or its file name when it has none.
        /// </summary>
        private static string GroupName(ReferenceFile group)
        {
            return string.IsNullOrEmpty(group.Description) ? Path.GetFileName(group.FileName) : group.Description;
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text);
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent(new IQTInvokerProgressChangedEventArgs(e.ProgressPercentage, e.UserState as string));
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IQTQualificationCompletedEventArgs args;
            if (e.Error != null || e.Cancelled)
            {
                args = new IQTQualificationCompletedEventArgs(e.Error, e.Cancelled, QualificationStatus.NONE);
            }
            else
            {
                args = new IQTQualificationCompletedEventArgs(null, false, (QualificationStatus)e.Result);
            }

            if (IQTQualificationCompletedEvent != null)
            {
                IQTQualificationCompletedEvent(this, args);
            }
        }
    }

    /// <summary>
    /// Progress of a qualification run: the percentage of files done and a status message.
    /// </summary>
    internal class IQTInvokerProgressChangedEventArgs : ProgressChangedEventArgs
    {
        private string qualificationStatus;

        /// <summary>
        /// Constructor
        /// </summary>
        public IQTInvokerProgressChangedEventArgs(int progressPercentage, string qualificationStatus)
            : base(progressPercentage, null)
        {
            this.qualificationStatus = qualificationStatus;
        }

        /// <summary>
        /// Status message of the run
        /// </summary>
        public string QualificationStatus
        {
            get { return qualificationStatus; }
        }
    }

    /// <summary>
    /// Completion of a qualification run: Error, Cancelled and the run's status.
    /// </summary>
    internal class IQTQualificationCompletedEventArgs : AsyncCompletedEventArgs
    {
        private QualificationStatus status;

        /// <summary>
        /// Constructor
        /// </summary>
        public IQTQualificationCompletedEventArgs(Exception error, bool cancelled, QualificationStatus status)
            : base(error, cancelled, null)
        {
            this.status = status;
        }

        /// <summary>
        /// PASS or FAIL of a completed run; NONE when it was cancelled or stopped by an exception.
        /// </summary>
        public QualificationStatus IQTQualificationStatus
        {
            get { return status; }
        }
    }
}
