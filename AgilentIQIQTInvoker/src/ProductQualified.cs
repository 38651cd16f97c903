/*
 * A Windows Forms row control for one product whose checks have finished: a check box with the
 * product name, a status label, a button to run the checks again, links to the HTML and PDF
 * reports, and a picture that opens the report folder. The constructor builds the layout and keeps
 * the product and silent flag, which every handler later reads. The button does not run checks
 * itself; it raises QualifyProduct with the product, and the subscriber does the work. Both report
 * links go through OpenReport, which starts the shell on a worker thread and, unless silent,
 * reports a missing file in a dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Agilent.IQ.IQT;
using Agilent.IQ.IQTInvoker.Properties;

namespace Agilent.IQ.IQTInvoker
{
    /// <summary>
    /// Row for a product whose checks have finished, with a check box, a button to run the checks
    /// again, and links to the reports and report folder.
    /// </summary>
    public class ProductQualified : UserControl
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelStatus;
        private Button btnQualify;
        private LinkLabel _pdfLink;
        private CheckBox chkProductName;
        private PictureBox imgReports;
        private LinkLabel _htmlReport;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent here never assigns components, so the null check is what keeps
            // this from throwing.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The tool tip is created by a field initializer rather than added to components,
                // so it is disposed separately.
                _toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (ProductQualified));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.btnQualify = new System.Windows.Forms.Button();
            this.chkProductName = new System.Windows.Forms.CheckBox();
            this.imgReports = new System.Windows.Forms.PictureBox();
            this._pdfLink = new System.Windows.Forms.LinkLabel();
            this._htmlReport = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.imgReports)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.labelStatus, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnQualify, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkProductName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.imgReports, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this._pdfLink, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this._htmlReport, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // btnQualify
            // 
            resources.ApplyResources(this.btnQualify, "btnQualify");
            this.btnQualify.Name = "btnQualify";
            this.btnQualify.UseVisualStyleBackColor = true;
            this.btnQualify.Click += new System.EventHandler(this.btnQualify_Click);
            // 
            // chkProductName
            // 
            resources.ApplyResources(this.chkProductName, "chkProductName");
            this.tableLayoutPanel1.SetColumnSpan(this.chkProductName, 3);
            this.chkProductName.Name = "chkProductName";
            this.chkProductName.UseVisualStyleBackColor = true;
            // 
            // imgReports
            // 
            resources.ApplyResources(this.imgReports, "imgReports");
            this.imgReports.Cursor = System.Windows.Forms.Cursors.Hand;
            this.imgReports.Name = "imgReports";
            this.imgReports.TabStop = false;
            this.imgReports.Click += new System.EventHandler(this.imgReports_Click);
            // 
            // _pdfLink
            // 
            resources.ApplyResources(this._pdfLink, "_pdfLink");
            this._pdfLink.Name = "_pdfLink";
            this._pdfLink.TabStop = true;
            this._pdfLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._pdfLink_LinkClicked);
            // 
            // _htmlReport
            // 
            resources.ApplyResources(this._htmlReport, "_htmlReport");
            this._htmlReport.Name = "_htmlReport";
            this._htmlReport.TabStop = true;
            this._htmlReport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this._htmlReport_LinkClicked);
            // 
            // ProductQualified
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ProductQualified";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (this.imgReports)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Raised only by InitializeQualification, with the product given to the constructor.
        /// </summary>
        public event EventHandler<ProductEventArgs> QualifyProduct;
        private readonly ToolTip _toolTip = new ToolTip();

        /// <summary>
        /// Reads and writes the check box, which the form's select-all and qualify-selected actions
        /// use.
        /// </summary>
        public bool Selected
        {
            get { return chkProductName.Checked; }
            set { chkProductName.Checked = value; }
        }

        /// <summary>
        /// The layout is built and the fields set only for a non-null product; with null, the
        /// control has no children and _product stays null.
        /// </summary>
        public ProductQualified(Product product, bool silentMode)
        {
            if (product != null)
            {
                InitializeComponent();
                _toolTip.SetToolTip(imgReports, Resources.ReportFolder);

                _product = product;
                chkProductName.Text = product.Name;
                _silentMode = silentMode;

                // File.Exists returns false for a null or empty path, so a product without a
                // report location shows the absent text.
                if (File.Exists(product.ReportLocation))
                {
                    // One link spans the whole text; the click handler still opens the product's
                    // report path.
                    _htmlReport.Links.Add(new LinkLabel.Link(0, _htmlReport.Text.Length, product.ReportLocation));    
                }
                else
                {
                    // The default cursor, the regular font and the cleared links make the label
                    // read as plain text.
                    _htmlReport.Text = Resources.ReportAbsent;
                    _htmlReport.Cursor = Cursors.Default;
                    _htmlReport.Font = new Font(labelStatus.Font, FontStyle.Regular);
                    _htmlReport.Links.Clear();
                }

                if (File.Exists(product.PdfReportName))
                {
                    // The link data holds the PDF path, but the click handler reads
                    // _product.PdfReportName instead.
                    _pdfLink.Links.Add(new LinkLabel.Link(0, _pdfLink.Text.Length, product.PdfReportName)); 
                }
                else
                {
                    // Unlike the HTML report, a missing PDF leaves no text: its cell in the table
                    // stays empty.
                    this.tableLayoutPanel1.Controls.Remove(_pdfLink);    
                }
            }
        }

        private void btnQualify_Click(object sender, EventArgs e)
        {
            InitializeQualification();   
        }

        private void _pdfLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenReport(_product.PdfReportName, true);
        }

        public void OpenReport(string path, bool startOnThread)
        {
            if (File.Exists(path))
            {
                if (startOnThread)
                {
                    // Opening on a worker thread keeps the UI responsive while the shell starts
                    // the viewer.
                    ParameterizedThreadStart starter = Open;
                    // The thread is not kept; it ends once Process.Start returns or throws.
                    Thread thread = new Thread(starter);
                    thread.Start(path);
                }
                else
                {
                    // Runs on the calling thread, so any exception from Process.Start reaches the
                    // caller.
                    Process.Start(path);
                }
                   
            }
            else
            {
                // Silent mode shows no dialogs, so a missing report is ignored.
                if (!_silentMode)
                {
                    // The product name is put first so the user can tell which row's report is
                    // missing.
                    MessageBox.Show(_product.Name + ": " + string.Format(Resources.FileDoesNotExist, path), Resources.IQT,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// ParameterizedThreadStart passes an object; the as cast gives null if it is not a string.
        /// </summary>
        private void Open(object path)
        {
            try
            {
                // The exception is swallowed because an unhandled exception on this worker thread
                // would end the process.
                Process.Start(path as string);
            }
            catch (Win32Exception){}
        }


        private Product _product;

        private bool _silentMode;

        /// <summary>
        /// Public, so code outside the row can raise the same event as the button.
        /// </summary>
        public void InitializeQualification()
        {
            // With no subscriber, clicking the button does nothing.
            if (QualifyProduct != null)
            {
                ProductEventArgs pea = new ProductEventArgs(_product);
                QualifyProduct(this, pea);
            }
        }

        private void imgReports_Click(object sender, EventArgs e)
        {
            // A missing folder is ignored without a message.
            if (Directory.Exists(_product.ReportFolder))
            {
                // Starting a folder path opens it in the shell; this runs on the UI thread, unlike
                // the report links.
                Process.Start(_product.ReportFolder);
            }
        }

        private void _htmlReport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenReport(_product.ReportLocation, true);
        }
    }
}
