/*
 * Shows a window of products and moves each one through three kinds of row: a ProductToQualify row
 * waiting to run, a ProductQualification row while a run is under way, and a ProductQualified row
 * once it ends. Every row sits inside its own plain Panel in flowLayoutPanel1, named after the
 * product, and AddControl swaps a product's panel in place when its row changes kind. Rows raise
 * QualifyProduct to start a run. A finished run's QualificationCompleted replaces its row, may
 * open the report and, when the form was built to exit, closes the form or ends the application.
 * silentMode keeps the window hidden and drops every message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Agilent.IQ.IQT;
using Agilent.IQ.IQTInvoker.Properties;

namespace Agilent.IQ.IQTInvoker
{
    /// <summary>
    /// Localizable, so texts and layout come from per-culture resources through
    /// ComponentResourceManager; Text, which GetFormTitle uses as a format string, is loaded this
    /// way.
    /// </summary>
    [Localizable(true)]
    public class ProductQualificationForm : Form
    {
        private IContainer components;
        private ToolStrip toolStrip1;
        private Panel panel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel2;
        private TableLayoutPanel tableLayoutPanel2;
        private CheckBox chkSelectAll;
        private Label label1;
        private Button btnQualifySel;
        private TableLayoutPanel tPanelCheckAll;
        /// <summary>
        /// Check-on-click toggle whose state is handed to each new ProductQualification; it stays
        /// disabled while any run is present.
        /// </summary>
        private ToolStripButton showOkFiles;
        /// <summary>
        /// Check-on-click toggle deciding whether a finished run's report is opened; it is read
        /// only when a run completes.
        /// </summary>
        private ToolStripButton openInBrowser;
        private ImageList imageList1;
        private ToolStripButton _helpButton;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof (ProductQualificationForm));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.showOkFiles = new System.Windows.Forms.ToolStripButton();
            this.openInBrowser = new System.Windows.Forms.ToolStripButton();
            this._helpButton = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.btnQualifySel = new System.Windows.Forms.Button();
            this.chkSelectAll = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tPanelCheckAll = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tPanelCheckAll.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showOkFiles,
            this.openInBrowser,
            this._helpButton});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Stretch = true;
            // 
            // showOkFiles
            // 
            this.showOkFiles.Checked = true;
            this.showOkFiles.CheckOnClick = true;
            this.showOkFiles.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.showOkFiles, "showOkFiles");
            this.showOkFiles.Name = "showOkFiles";
            this.showOkFiles.CheckStateChanged += new System.EventHandler(toolStripButton_CheckStateChanged);
            // 
            // openInBrowser
            // 
            this.openInBrowser.CheckOnClick = true;
            resources.ApplyResources(this.openInBrowser, "openInBrowser");
            this.openInBrowser.Name = "openInBrowser";
            this.openInBrowser.CheckStateChanged += new System.EventHandler(toolStripButton_CheckStateChanged);
            // 
            // _helpButton
            // 
            this._helpButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._helpButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this._helpButton, "_helpButton");
            this._helpButton.Name = "_helpButton";
            this._helpButton.Click += new System.EventHandler(this._helpButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnQualifySel, 1, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnQualifySel
            // 
            resources.ApplyResources(this.btnQualifySel, "btnQualifySel");
            this.btnQualifySel.Name = "btnQualifySel";
            this.btnQualifySel.UseVisualStyleBackColor = true;
            this.btnQualifySel.Click += new System.EventHandler(this.btnQualifySel_Click);
            // 
            // chkSelectAll
            // 
            resources.ApplyResources(this.chkSelectAll, "chkSelectAll");
            this.chkSelectAll.Name = "chkSelectAll";
            this.chkSelectAll.UseVisualStyleBackColor = true;
            this.chkSelectAll.CheckedChanged += new System.EventHandler(this.chkSelectAll_CheckedChanged);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.tPanelCheckAll);
            this.flowLayoutPanel1.MaximumSize = new System.Drawing.Size(677, 382);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // tPanelCheckAll
            // 
            resources.ApplyResources(this.tPanelCheckAll, "tPanelCheckAll");
            this.tPanelCheckAll.Controls.Add(this.chkSelectAll, 0, 0);
            this.tPanelCheckAll.Name = "tPanelCheckAll";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Name = "panel2";
            // 
            // imageList1
            // 
            this.imageList1.ImageStream =
                ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "cancel");
            this.imageList1.Images.SetKeyName(1, "check");
            // 
            // ProductQualificationForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.toolStrip1);
            this.MaximizeBox = false;
            this.Name = "ProductQualificationForm";
            this.Resize += new System.EventHandler(this.ProductQualificationForm_Resize);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.tPanelCheckAll.ResumeLayout(false);
            this.tPanelCheckAll.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Set only by the single-product constructor; when true, the end of the last run closes
        /// the form, or exits the application in silent mode.
        /// </summary>
        private bool exitApplication;
        /// <summary>
        /// Width of flowLayoutPanel1 last seen in the normal window state; every row panel is sized
        /// from it, so maximising the window does not widen rows.
        /// </summary>
        private int flowPanelWidth;
        /// <summary>
        /// When true the form is never shown and ShowMessageBox shows nothing; the flag is also
        /// handed to each ProductQualified row.
        /// </summary>
        private bool silentMode;

        /// <summary>
        /// Shared setup for both constructors. The designer leaves showOkFiles checked and
        /// openInBrowser unchecked, so setting them here, after toolStripButton_CheckStateChanged
        /// is attached, changes both and gives each its check or cancel image.
        /// </summary>
        private ProductQualificationForm()
        {
            InitializeComponent();
            // Cached before any row is added, because AddControl sizes rows from flowPanelWidth
            // rather than from the live width.
            flowPanelWidth = flowLayoutPanel1.Width;
            openInBrowser.Checked = true;
            showOkFiles.Checked = false;
            // Must follow InitializeComponent, which loads the Text that GetFormTitle formats.
            this.Text = GetFormTitle();
        }

        /// <summary>
        /// Lists the products as waiting rows for the user to pick; with exactly one product the
        /// multi-select button and the select-all row are hidden.
        /// </summary>
        internal ProductQualificationForm(Product[] products)
            : this()
        {
            if (products.Length == 1)
            {
                btnQualifySel.Visible = false;
                tPanelCheckAll.Visible = false;
            }
            foreach (var product in products)
            {
                AddProductToList(product);
            }
        }


        /// <summary>
        /// Starts one product at once; both multi-select controls are hidden because there is only
        /// ever one row.
        /// </summary>
        internal ProductQualificationForm(Product product, bool showOkFiles, bool exitApp, bool silentMode)
            : this()
        {
            // Must be set before AddProductToQualify, which reads showOkFiles.Checked when it
            // builds the run's row.
            this.showOkFiles.Checked = showOkFiles;
            exitApplication = exitApp;
            btnQualifySel.Visible = false;
            tPanelCheckAll.Visible = false;
            this.silentMode = silentMode;
            // In silent mode the window stays hidden, and when exitApp is true the completion
            // handler ends the application with Application.Exit.
            this.Visible = !silentMode;
            AddProductToQualify(product);
        }

        /// <summary>
        /// Only wrappers whose exact type is Panel are scanned, so tPanelCheckAll, a
        /// TableLayoutPanel, is skipped; Controls[0] is the row AddControl put inside. Rows still
        /// running are neither collected nor started.
        /// </summary>
        private void btnQualifySel_Click(object sender, EventArgs e)
        {
            List<ProductToQualify> pToQualifyCollection = new List<ProductToQualify>();
            List<ProductQualified> pQualifiedCollection = new List<ProductQualified>();
            foreach (Control panel in flowLayoutPanel1.Controls)
            {
                if (panel.GetType().Equals(typeof (Panel)))
                {
                    ProductToQualify pToQualify = panel.Controls[0] as ProductToQualify;
                    if (pToQualify == null)
                    {
                        ProductQualified pQualified = panel.Controls[0] as ProductQualified;
                        if (pQualified != null)
                            if (pQualified.Selected)
                            {
                                pQualifiedCollection.Add(pQualified);
                            }
                    }
                    else if (pToQualify.Selected)
                    {
                        pToQualifyCollection.Add(pToQualify);
                    }
                }
            }
            // With nothing selected a prompt is shown, unless silent, and nothing starts.
            if ((pToQualifyCollection.Count == 0) && (pQualifiedCollection.Count == 0))
            {
                ShowMessageBox(Resources.ProductNotSelected, Resources.IQT, MessageBoxButtons.OK,
                               MessageBoxIcon.Question);
                return;
            }
            // All selections are gathered before any row starts; waiting rows start before
            // finished ones.
            foreach (var pToQualify in pToQualifyCollection)
            {
                pToQualify.InitializeQualification();
            }
            foreach (var pQualified in pQualifiedCollection)
            {
                pQualified.InitializeQualification();
            }
            // Clearing the box raises chkSelectAll_CheckedChanged, which deselects every row; if
            // the box was already clear no event fires and row selections stay as they are.
            chkSelectAll.Checked = false;
        }

        /// <summary>
        /// Copies the box's state onto every waiting or finished row, using the same exact-Panel
        /// scan as btnQualifySel_Click; running rows are left out.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            foreach (Control panel in flowLayoutPanel1.Controls)
            {
                if (panel.GetType().Equals(typeof (Panel)))
                {
                    ProductToQualify pToQualify = panel.Controls[0] as ProductToQualify;
                    if (pToQualify == null)
                    {
                        ProductQualified pQualified = panel.Controls[0] as ProductQualified;
                        if (pQualified != null)
                            pQualified.Selected = chkSelectAll.Checked;
                    }
                    else
                    {
                        pToQualify.Selected = chkSelectAll.Checked;
                    }
                }
            }
        }

        private void ProductQualificationForm_Resize(object sender, EventArgs e)
        {
            // Width is recorded only in the normal state, so a maximised or minimised window keeps
            // rows at the last normal width.
            if (WindowState == FormWindowState.Normal)
                flowPanelWidth = flowLayoutPanel1.Width;
            // The as-Panel test also matches a TableLayoutPanel, so tPanelCheckAll is resized too,
            // with chkSelectAll as its first child.
            foreach (Control c in flowLayoutPanel1.Controls)
            {
                Panel p = c as Panel;
                if (p != null)
                    SetPanelAndControlSize(p, p.Controls[0]);
            }
        }

        /// <summary>
        /// Raised by a waiting or finished row to start or repeat its product's run; null arguments
        /// are ignored.
        /// </summary>
        private void pToQual_QualifyProduct(object sender, ProductEventArgs e)
        {
            if (e != null)
            {
                QualifyProduct(e.ProductObj);
            }
        }

        /// <summary>
        /// Runs when a product's qualification ends, taking sender as that Product. A
        /// ProductQualified row of the same name replaces the running row, and only after that swap
        /// can IfAllQualCompleted count this run as done, so the order matters.
        /// </summary>
        private void pQualification_QualificationCompleted(object sender, IQCompeletionEventArgs e)
        {
            Product product = sender as Product;
            var pQualified = new ProductQualified(product, silentMode);
            pQualified.QualifyProduct += pToQual_QualifyProduct;
            pQualified.Name = product.Name;
            AddControl(pQualified);
            bool allCompleted = IfAllQualCompleted();
            // Exit mode with a visible window: the report opens if asked, then the form closes;
            // OpenReport gets false here and true in the non-exit case below.
            if (exitApplication && allCompleted && !silentMode)
            {
                if (openInBrowser.Checked)
                {
                    pQualified.OpenReport(product.ReportLocation, false);
                }
                Close();
                return;
            }
            // Exit mode while silent: the application ends without opening anything.
            if (exitApplication && allCompleted && silentMode)
            {
                Application.Exit();
                return;
            }
            // Not exiting, or runs still going: the report opens if asked, unless silent.
            if (openInBrowser.Checked && !silentMode)
            {
                pQualified.OpenReport(product.ReportLocation, true);
            }

            // Re-enables the toggle that AddProductToQualify disabled, once no run is left.
            if (allCompleted)
                showOkFiles.Enabled = true;
        }

        /// <summary>
        /// True when no wrapper holds a ProductQualification; an empty list also gives true.
        /// Example: with A finished and B running it returns false until B's row is replaced.
        /// </summary>
        private bool IfAllQualCompleted()
        {
            foreach (Control panel in flowLayoutPanel1.Controls)
            {
                if (panel.GetType().Equals(typeof (Panel)))
                {
                    ProductQualification pQualifying = panel.Controls[0] as ProductQualification;
                    if (pQualifying != null)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Puts the assembly version into Text's {0}; version 3.1.27 gives A.03.01.027, with major
        /// and minor padded to two digits and build to three. A Text with no placeholder comes back
        /// unchanged.
        /// </summary>
        private string GetFormTitle()
        {
            AssemblyName appName = Assembly.GetExecutingAssembly().GetName();
            const string versionFormat = "A.{0:00}.{1:00}.{2:000}";
            string version = string.Format(versionFormat, appName.Version.Major, appName.Version.Minor,
                                            appName.Version.Build);
            return string.Format(Text, version);
        }

        /// <summary>
        /// Puts a running row in place of any row with the same name, then disables showOkFiles
        /// until every run ends, because the toggle's state is taken when the row is built.
        /// </summary>
        private void AddProductToQualify(Product product)
        {
            var pQualification = new ProductQualification(product, showOkFiles.Checked);
            pQualification.Name = product.Name;
            showOkFiles.Enabled = false;
            AddControl(pQualification);
            pQualification.QualificationCompleted += pQualification_QualificationCompleted;
        }

        /// <summary>
        /// Adds a waiting row; its QualifyProduct event leads to QualifyProduct and so to a running
        /// row in its place.
        /// </summary>
        private void AddProductToList(Product product)
        {
            var pToQualify = new ProductToQualify(product);
            pToQualify.Name = product.Name;
            pToQualify.QualifyProduct += pToQual_QualifyProduct;
            AddControl(pToQualify);
        }

        /// <summary>
        /// Wraps the control in a Panel carrying the control's name, the key by which later rows
        /// for the same product find and replace it, so products sharing a Name share one row. The
        /// child's 4-pixel side margins match the 8 that SetPanelAndControlSize takes off its
        /// width.
        /// </summary>
        internal void AddControl(Control cToAdd)
        {
            var newPanel = new Panel {Name = cToAdd.Name};
            newPanel.Margin = new Padding(0);
            newPanel.Padding = new Padding(0, 4, 0, 4);
            cToAdd.Margin = new Padding(4, 0, 4, 0);
            cToAdd.Padding = new Padding(0);
            cToAdd.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            SetPanelAndControlSize(newPanel, cToAdd);
            newPanel.Controls.Add(cToAdd);

            // No panel of that name yet: it is appended, so rows appear in the order they were
            // added.
            if (flowLayoutPanel1.Controls[cToAdd.Name] == null)
            {
                flowLayoutPanel1.Controls.Add(newPanel);
            }
            else
            {
                // FlowLayoutPanel lays out in collection order, so the new panel and every later
                // one are removed and re-added. Example: replacing B in [tPanelCheckAll, A, B, C]
                // gives index 2 and toRebase [newB, C]; C then B are removed, and re-adding yields
                // [tPanelCheckAll, A, newB, C].
                List<Control> toRebase = new List<Control>();
                int indexToRebaseFrom = flowLayoutPanel1.Controls.IndexOfKey(cToAdd.Name);
                Control replacedPanel = flowLayoutPanel1.Controls[indexToRebaseFrom];
                toRebase.Add(newPanel);
                for (int i = indexToRebaseFrom + 1; i < flowLayoutPanel1.Controls.Count; i++)
                {
                    toRebase.Add(flowLayoutPanel1.Controls[i]);
                }
                // Removing from the end keeps the lower indices valid while the loop runs.
                for (int i = flowLayoutPanel1.Controls.Count - 1; i >= indexToRebaseFrom; i--)
                {
                    flowLayoutPanel1.Controls.Remove(flowLayoutPanel1.Controls[i]);
                }
                foreach (var control in toRebase)
                {
                    flowLayoutPanel1.Controls.Add(control);
                }
                // Disposing the old wrapper also disposes the row it held.
                replacedPanel.Dispose();
            }
        }

        /// <summary>
        /// With flowPanelWidth 660 the panel is 640 wide and the child 632, which leaves room for
        /// its 4-pixel margins; the panel takes the child's height, and MaximumSize pins both.
        /// </summary>
        private void SetPanelAndControlSize(Panel panel, Control childControl)
        {
            panel.Width = flowPanelWidth - 20;
            childControl.Width = panel.Width - 8;
            panel.Height = childControl.Height;
            panel.MaximumSize = new Size(flowPanelWidth - 20, childControl.Height);
        }

        /// <summary>
        /// The cursor is reset even when building the row throws.
        /// </summary>
        internal void QualifyProduct(Product product)
        {
            try
            {
                AddProductToQualify(product);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Shared by both toggles: the image follows the checked state, using the key names set on
        /// imageList1.
        /// </summary>
        private void toolStripButton_CheckStateChanged(object sender, EventArgs e)
        {
            ToolStripButton btn = sender as ToolStripButton;
            if (btn != null)
            {
                if (btn.Checked)
                {
                    btn.Image = imageList1.Images["check"];
                }
                else
                {
                    btn.Image = imageList1.Images["cancel"];
                }
            }
        }

        /// <summary>
        /// Opens the help file named in settings, taken from the assembly's folder, with its
        /// associated program; a missing file or a failed start ends in an error message, which
        /// silent mode drops.
        /// </summary>
        private void _helpButton_Click(object sender, EventArgs e)
        {
            string exeLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string helpPath = Path.Combine(exeLocation, Settings.Default.HelpFile);
            if (File.Exists(helpPath))
            {
                try
                {
                    Process.Start(helpPath);
                }
                catch (Win32Exception)
                {
                    ShowMessageBox("Could not open the help file", "Help", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                ShowMessageBox("Could not find the help file", "Help", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Every message goes through here so silent mode can drop them all; no result is returned.
        /// </summary>
        private void ShowMessageBox(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (!silentMode)
                MessageBox.Show(text, title, buttons, icon);
        }
    }
}
