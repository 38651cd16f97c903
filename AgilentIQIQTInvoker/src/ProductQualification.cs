using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Agilent.IQ.IQT;

namespace Agilent.IQ.IQTInvoker
{
    /// <summary>
    /// Shows one product's qualification. Qualification starts in the constructor, so creating this
    /// control is enough to run it.
    /// </summary>
    public class ProductQualification : UserControl
    {
        private delegate void QualificationProgressChangedDelegate(object sender, IQProgressEventArgs e);
        private delegate void QualificationCompletedDelegate(object sender, IQCompeletionEventArgs e);

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Label labelProduct;
        private ProgressBar progressBar1;
        private Button btnCancel;
        private Label labelStatus;
        private PictureBox imgReports;

        private Product product;

        private ToolTip toolTip = new ToolTip();

        private bool addOkFiles = true;
        private bool enableCancel = true;

        public ProductQualification(Product product, bool showOkFiles)
        {
            // With a null product no child controls are created, no handlers are attached and no
            // qualification starts.
            if (product != null)
            {
                InitializeComponent();
                this.toolTip.SetToolTip(this.imgReports, Properties.Resources.ReportFolder);
                this.product = product;
                labelProduct.Text = product.Name;
                this.addOkFiles = showOkFiles;
                // Handlers are attached before Qualify so that progress or completion raised
                // during the call is not missed.
                this.product.QualificationProgressChanged += new EventHandler<IQProgressEventArgs>(product_QualificationProgressChanged);
                this.product.QualificationCompleted += new EventHandler<IQCompeletionEventArgs>(product_QualificationCompleted);
                this.product.Qualify(this.addOkFiles);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                this.toolTip.Dispose();
                // A disposed control no longer receives the product's events.
                if (this.product != null)
                {
                    this.product.QualificationProgressChanged -= new EventHandler<IQProgressEventArgs>(product_QualificationProgressChanged);
                    this.product.QualificationCompleted -= new EventHandler<IQCompeletionEventArgs>(product_QualificationCompleted);
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProductQualification));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.imgReports = new PictureBox();
            this.labelProduct = new Label();
            this.progressBar1 = new ProgressBar();
            this.btnCancel = new Button();
            this.labelStatus = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.imgReports)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.imgReports, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.labelProduct, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.progressBar1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.btnCancel, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.labelStatus, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // imgReports
            // 
            resources.ApplyResources(this.imgReports, "imgReports");
            this.imgReports.Cursor = Cursors.Hand;
            this.imgReports.Name = "imgReports";
            this.imgReports.TabStop = false;
            this.imgReports.Click += new EventHandler(this.imgReports_Click);
            // 
            // labelProduct
            // 
            resources.ApplyResources(this.labelProduct, "labelProduct");
            this.labelProduct.Name = "labelProduct";
            // 
            // progressBar1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.progressBar1, 2);
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Value = 1;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // labelStatus
            // 
            resources.ApplyResources(this.labelStatus, "labelStatus");
            this.labelStatus.Name = "labelStatus";
            // 
            // ProductQualification
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ProductQualification";
            this.Load += new EventHandler(this.ProductQualification_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)(this.imgReports)).EndInit();
            this.ResumeLayout(false);
        }

        private void ProductQualification_Load(object sender, EventArgs e)
        {

        }

        #region Event Handlers
        private void product_QualificationProgressChanged(object sender, IQProgressEventArgs e)
        {
            // Product events may arrive off the UI thread. Invoke re-enters this handler on the UI
            // thread and blocks the caller until it returns.
            if (this.InvokeRequired)
            {
                QualificationProgressChangedDelegate d = new QualificationProgressChangedDelegate(this.product_QualificationProgressChanged);
                this.Invoke(d, new object[] { sender, e });
                return;
            }

            // "ID007" is not shown as status. It turns Cancel off, and nothing in this control
            // turns it back on.
            if (e.Message.Equals("ID007"))
            {
                this.enableCancel = false;
            }
            else
            {
                this.labelStatus.Text = e.Message;
            }

            if (enableCancel)
            {
                btnCancel.Enabled = true;
            }
            else
            {
                btnCancel.Enabled = false;
            }

            // Values above 100 are dropped, because ProgressBar throws when Value exceeds Maximum.
            if (e.PercentComplete <= 100)
            {
                this.progressBar1.Value = e.PercentComplete;
            }
        }

        private void product_QualificationCompleted(object sender, IQCompeletionEventArgs e)
        {
            if (this.InvokeRequired)
            {
                QualificationCompletedDelegate d = new QualificationCompletedDelegate(this.product_QualificationCompleted);
                this.Invoke(d, new object[] { sender, e });
                return;
            }

            if (QualificationCompleted != null)
            {
                // The sender passed on is the product, not this control.
                try
                {
                    QualificationCompleted(this.product, e);
                }
                catch (Exception ex)
                {
                    // Mono drops an exception thrown in a posted callback; hand it to the application as .NET does.
                    Application.OnThreadException(ex);
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            labelStatus.Text = Properties.Resources.QualificationAborted;
            this.product.AbortQualification();
        }

        private void imgReports_Click(object sender, EventArgs e)
        {
            // Opens the folder through the shell. A missing folder is ignored without notice.
            if (System.IO.Directory.Exists(this.product.ReportFolder))
            {
                System.Diagnostics.Process.Start(this.product.ReportFolder);
            }
        }

        #endregion

        #region public Event handler
        public event EventHandler<IQCompeletionEventArgs> QualificationCompleted;
        #endregion
    }
}
