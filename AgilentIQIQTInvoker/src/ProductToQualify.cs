/*
 * Renders one product as a row with a checkbox showing its name, a qualify button and a report
 * folder icon. The checkbox backs Selected, so a parent can read or set the selection on many
 * rows. The qualify button and InitializeQualification both hand the stored product to
 * QualifyProduct subscribers. The icon opens the product's report folder.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Agilent.IQ.IQT;

namespace Agilent.IQ.IQTInvoker
{
    /// <summary>
    /// One selectable product row. Qualification is only requested through the QualifyProduct event
    /// and never run here.
    /// </summary>
    public class ProductToQualify : UserControl
    {
        /// <summary>
        /// Raised with this row as sender and a ProductEventArgs wrapping the stored product, so
        /// one handler can serve many rows.
        /// </summary>
        public event EventHandler<ProductEventArgs> QualifyProduct;

        private Product product;

        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private Button btnQualify;
        private CheckBox chkProductName;
        private PictureBox imgReports;

        public bool Selected
        {
            get { return this.chkProductName.Checked; }
            set { this.chkProductName.Checked = value; }
        }

        private ToolTip toolTip = new ToolTip();        

        public ProductToQualify(Product product)
        {
            // With a null product no child controls are created, so Selected and the click
            // handlers must not be used.
            if (product != null)
            {
                InitializeComponent();
                this.toolTip.SetToolTip(this.imgReports, Properties.Resources.ReportFolder);
                // The product name is the checkbox text, so clicking the name also toggles
                // Selected.
                this.chkProductName.Text = product.Name;
                this.product = product;
            }

        }

        private void btnQualify_Click(object sender, EventArgs e)
        {            
            InitializeQualification();
        }

        /// <summary>
        /// Public so a caller can request qualification for this row without the button. Does
        /// nothing when there are no subscribers.
        /// </summary>
        public void InitializeQualification()
        {
            if (QualifyProduct != null)
            {
                // Each request builds new args around the same product reference kept since
                // construction.
                ProductEventArgs pEventArgs = new ProductEventArgs(product);
                QualifyProduct(this, pEventArgs);
            }
        }

        private void imgReports_Click(object sender, EventArgs e)
        {
            // When the report folder does not exist, the click does nothing. Otherwise the shell
            // opens the folder.
            if (System.IO.Directory.Exists(this.product.ReportFolder))
            {
                System.Diagnostics.Process.Start(this.product.ReportFolder);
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
                // The tooltip is not held in components, so it is disposed here on its own.
                this.toolTip.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProductToQualify));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.btnQualify = new Button();
            this.chkProductName = new CheckBox();
            this.imgReports = new PictureBox();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.imgReports)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.btnQualify, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.chkProductName, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.imgReports, 2, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // btnQualify
            // 
            resources.ApplyResources(this.btnQualify, "btnQualify");
            this.btnQualify.Name = "btnQualify";
            this.btnQualify.UseVisualStyleBackColor = true;
            this.btnQualify.Click += new EventHandler(this.btnQualify_Click);
            // 
            // chkProductName
            // 
            resources.ApplyResources(this.chkProductName, "chkProductName");
            this.chkProductName.Name = "chkProductName";
            this.chkProductName.UseVisualStyleBackColor = true;
            // 
            // imgReports
            // 
            resources.ApplyResources(this.imgReports, "imgReports");
            this.imgReports.Cursor = Cursors.Hand;
            this.imgReports.Name = "imgReports";
            this.imgReports.TabStop = false;
            this.imgReports.Click += new EventHandler(this.imgReports_Click);
            // 
            // ProductToQualify
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ProductToQualify";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)(this.imgReports)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
