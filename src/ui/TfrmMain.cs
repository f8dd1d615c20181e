/*
 * Main window that builds and edits a panel calculation held in global.facp. InitCalculation runs
 * the wizard and builds a TPanel from the chosen panel and loop-card rows. ShowCalculation then
 * binds the grids and fills the controls, ShowLoop shows the loop chosen in nudLoop, and
 * RefreshResults redraws that loop's results and the summary. When global.ui_being_updated is
 * clear, control handlers write edits to CurrentLoop or to the card lists and then call Changed.
 * The flag is set around every write the code makes to controls or bound rows. The device rows in
 * db.tblLpDevice serve all loops and are refilled for the current loop. ChangesHandled guards New,
 * Open and closing.
 */
namespace talverio.ui
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Data;
	using System.ComponentModel;
	using System.Windows.Forms;
	using talverio.logic;

	public class TfrmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuStrip mnuMain;
		private System.Windows.Forms.ToolStripMenuItem mnuFile;
		private System.Windows.Forms.ToolStripMenuItem mnuNew;
		private System.Windows.Forms.ToolStripMenuItem mnuOpen;
		private System.Windows.Forms.ToolStripMenuItem mnuSave;
		private System.Windows.Forms.ToolStripMenuItem mnuSaveAs;
		private System.Windows.Forms.ToolStripSeparator mnuSeparator1;
		private System.Windows.Forms.ToolStripMenuItem mnuPrint;
		private System.Windows.Forms.ToolStripSeparator mnuSeparator2;
		private System.Windows.Forms.ToolStripMenuItem mnuExit;
		private System.Windows.Forms.Label lblPanel;
		private System.Windows.Forms.GroupBox gbxLoop;
		private System.Windows.Forms.Label lblLoopNo;
		private System.Windows.Forms.NumericUpDown nudLoop;
		private System.Windows.Forms.CheckBox chkLoopFitted;
		private System.Windows.Forms.Label lblRelayIsolators;
		private System.Windows.Forms.NumericUpDown nudRelayIsolators;
		private System.Windows.Forms.Label lblFETIsolators;
		private System.Windows.Forms.NumericUpDown nudFETIsolators;
		private System.Windows.Forms.Label lblLoopSplitters;
		private System.Windows.Forms.NumericUpDown nudLoopSplitters;
		private System.Windows.Forms.Label lblCable;
		private System.Windows.Forms.ComboBox cbxCable;
		private System.Windows.Forms.Label lblDistribution;
		private System.Windows.Forms.ComboBox cbxDistribution;
		private System.Windows.Forms.Label lblRemoteLEDs;
		private System.Windows.Forms.NumericUpDown nudRemoteLEDs;
		private System.Windows.Forms.Label lblRemoteLEDCurrent;
		private System.Windows.Forms.TextBox txtRemoteLEDCurrent;
		private System.Windows.Forms.Label lblAvailable;
		private System.Windows.Forms.DataGridView dgvAvailable;
		private System.Windows.Forms.DataGridViewTextBoxColumn colAvailableModel;
		private System.Windows.Forms.DataGridViewTextBoxColumn colAvailableType;
		private System.Windows.Forms.Label lblAddQty;
		private System.Windows.Forms.TextBox txtAddQty;
		private System.Windows.Forms.Button butAdd;
		private System.Windows.Forms.Label lblPresent;
		private System.Windows.Forms.DataGridView dgvPresent;
		private System.Windows.Forms.DataGridViewCheckBoxColumn colPresentRemove;
		private System.Windows.Forms.DataGridViewTextBoxColumn colPresentName;
		private System.Windows.Forms.DataGridViewTextBoxColumn colPresentQty;
		private System.Windows.Forms.DataGridViewTextBoxColumn colPresentQIF;
		private System.Windows.Forms.DataGridViewTextBoxColumn colPresentIqsum;
		private System.Windows.Forms.DataGridViewTextBoxColumn colPresentIasum;
		private System.Windows.Forms.Button butRemove;
		private System.Windows.Forms.Label lblLoopIa;
		private System.Windows.Forms.Label lblLoopPercent;
		private System.Windows.Forms.Label lblLoopState;
		private System.Windows.Forms.Label lblLoopLength;
		private System.Windows.Forms.GroupBox gbxCards;
		private System.Windows.Forms.CheckBox chkOnboardFitted;
		private System.Windows.Forms.CheckBox chkAuxFitted;
		private System.Windows.Forms.DataGridView dgvCards;
		private System.Windows.Forms.DataGridViewTextBoxColumn colCardName;
		private System.Windows.Forms.DataGridViewTextBoxColumn colCardQty;
		private System.Windows.Forms.DataGridViewTextBoxColumn colCardIqsum;
		private System.Windows.Forms.DataGridViewTextBoxColumn colCardIasum;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;

		public TctlSummary ctlSummary;
		public System.Windows.Forms.PrintDialog printDialog;
		public TfrmWizard frmWizard;

		/// <summary>
		/// Device distribution texts, best first; each step down takes 0.125 off Kse.
		/// </summary>
		private static readonly string[] distribution = { "Excellent", "Good", "Average", "Poor", "Bad" };

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public TfrmMain()
		{
			// Required for Win Form Designer support
			InitializeComponent();
			ML.Tr(this);

			// One wizard is created here and reused by every later InitCalculation.
			frmWizard = new TfrmWizard();
			// Filling the combo boxes fires SelectedIndexChanged, and without the flag
			// LoopSetting_Changed would reach global.facp before any calculation exists.
			global.ui_being_updated = true;
			foreach (string text in distribution)
				cbxDistribution.Items.Add(ML.Tr(text));
			cbxCable.DataSource = db.tblCable;
			cbxCable.DisplayMember = "Name";
			cbxCable.ValueMember = "CSA";
			global.ui_being_updated = false;
			// With no calculation yet, this only disables the loop, card, summary, save and print
			// parts.
			ShowCalculation();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mnuMain = new System.Windows.Forms.MenuStrip();
			this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuNew = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSave = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSaveAs = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuPrint = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
			this.lblPanel = new System.Windows.Forms.Label();
			this.gbxLoop = new System.Windows.Forms.GroupBox();
			this.lblLoopNo = new System.Windows.Forms.Label();
			this.nudLoop = new System.Windows.Forms.NumericUpDown();
			this.chkLoopFitted = new System.Windows.Forms.CheckBox();
			this.lblRelayIsolators = new System.Windows.Forms.Label();
			this.nudRelayIsolators = new System.Windows.Forms.NumericUpDown();
			this.lblFETIsolators = new System.Windows.Forms.Label();
			this.nudFETIsolators = new System.Windows.Forms.NumericUpDown();
			this.lblLoopSplitters = new System.Windows.Forms.Label();
			this.nudLoopSplitters = new System.Windows.Forms.NumericUpDown();
			this.lblCable = new System.Windows.Forms.Label();
			this.cbxCable = new System.Windows.Forms.ComboBox();
			this.lblDistribution = new System.Windows.Forms.Label();
			this.cbxDistribution = new System.Windows.Forms.ComboBox();
			this.lblRemoteLEDs = new System.Windows.Forms.Label();
			this.nudRemoteLEDs = new System.Windows.Forms.NumericUpDown();
			this.lblRemoteLEDCurrent = new System.Windows.Forms.Label();
			this.txtRemoteLEDCurrent = new System.Windows.Forms.TextBox();
			this.lblAvailable = new System.Windows.Forms.Label();
			this.dgvAvailable = new System.Windows.Forms.DataGridView();
			this.colAvailableModel = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colAvailableType = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.lblAddQty = new System.Windows.Forms.Label();
			this.txtAddQty = new System.Windows.Forms.TextBox();
			this.butAdd = new System.Windows.Forms.Button();
			this.lblPresent = new System.Windows.Forms.Label();
			this.dgvPresent = new System.Windows.Forms.DataGridView();
			this.colPresentRemove = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.colPresentName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colPresentQty = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colPresentQIF = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colPresentIqsum = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colPresentIasum = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.butRemove = new System.Windows.Forms.Button();
			this.lblLoopIa = new System.Windows.Forms.Label();
			this.lblLoopPercent = new System.Windows.Forms.Label();
			this.lblLoopState = new System.Windows.Forms.Label();
			this.lblLoopLength = new System.Windows.Forms.Label();
			this.gbxCards = new System.Windows.Forms.GroupBox();
			this.chkOnboardFitted = new System.Windows.Forms.CheckBox();
			this.chkAuxFitted = new System.Windows.Forms.CheckBox();
			this.dgvCards = new System.Windows.Forms.DataGridView();
			this.colCardName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colCardQty = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colCardIqsum = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colCardIasum = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ctlSummary = new talverio.ui.TctlSummary();
			this.printDialog = new System.Windows.Forms.PrintDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.mnuMain.SuspendLayout();
			this.gbxLoop.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudLoop)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRelayIsolators)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudFETIsolators)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLoopSplitters)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRemoteLEDs)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvAvailable)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvPresent)).BeginInit();
			this.gbxCards.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvCards)).BeginInit();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuFile });
			this.mnuMain.Location = new System.Drawing.Point(0, 0);
			this.mnuMain.Name = "mnuMain";
			this.mnuMain.Size = new System.Drawing.Size(984, 24);
			this.mnuMain.TabIndex = 0;
			// 
			// mnuFile
			// 
			this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.mnuNew, this.mnuOpen, this.mnuSave, this.mnuSaveAs, this.mnuSeparator1,
				this.mnuPrint, this.mnuSeparator2, this.mnuExit });
			this.mnuFile.Name = "mnuFile";
			this.mnuFile.Text = ML.Tr("&File");
			// 
			// mnuNew
			// 
			this.mnuNew.Name = "mnuNew";
			this.mnuNew.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N;
			this.mnuNew.Text = ML.Tr("&New");
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
			// 
			// mnuOpen
			// 
			this.mnuOpen.Name = "mnuOpen";
			this.mnuOpen.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O;
			this.mnuOpen.Text = ML.Tr("&Open...");
			this.mnuOpen.Click += new System.EventHandler(this.mnuOpen_Click);
			// 
			// mnuSave
			// 
			this.mnuSave.Name = "mnuSave";
			this.mnuSave.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
			this.mnuSave.Text = ML.Tr("&Save");
			this.mnuSave.Click += new System.EventHandler(this.mnuSave_Click);
			// 
			// mnuSaveAs
			// 
			this.mnuSaveAs.Name = "mnuSaveAs";
			this.mnuSaveAs.Text = ML.Tr("Save &As...");
			this.mnuSaveAs.Click += new System.EventHandler(this.mnuSaveAs_Click);
			// 
			// mnuPrint
			// 
			this.mnuPrint.Name = "mnuPrint";
			this.mnuPrint.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P;
			this.mnuPrint.Text = ML.Tr("&Print...");
			this.mnuPrint.Click += new System.EventHandler(this.mnuPrint_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Name = "mnuExit";
			this.mnuExit.Text = ML.Tr("E&xit");
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// lblPanel
			// 
			this.lblPanel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPanel.Location = new System.Drawing.Point(12, 30);
			this.lblPanel.Name = "lblPanel";
			this.lblPanel.Size = new System.Drawing.Size(960, 20);
			this.lblPanel.TabIndex = 1;
			// 
			// gbxLoop
			// 
			this.gbxLoop.Controls.Add(this.lblLoopNo);
			this.gbxLoop.Controls.Add(this.nudLoop);
			this.gbxLoop.Controls.Add(this.chkLoopFitted);
			this.gbxLoop.Controls.Add(this.lblRelayIsolators);
			this.gbxLoop.Controls.Add(this.nudRelayIsolators);
			this.gbxLoop.Controls.Add(this.lblFETIsolators);
			this.gbxLoop.Controls.Add(this.nudFETIsolators);
			this.gbxLoop.Controls.Add(this.lblLoopSplitters);
			this.gbxLoop.Controls.Add(this.nudLoopSplitters);
			this.gbxLoop.Controls.Add(this.lblCable);
			this.gbxLoop.Controls.Add(this.cbxCable);
			this.gbxLoop.Controls.Add(this.lblDistribution);
			this.gbxLoop.Controls.Add(this.cbxDistribution);
			this.gbxLoop.Controls.Add(this.lblRemoteLEDs);
			this.gbxLoop.Controls.Add(this.nudRemoteLEDs);
			this.gbxLoop.Controls.Add(this.lblRemoteLEDCurrent);
			this.gbxLoop.Controls.Add(this.txtRemoteLEDCurrent);
			this.gbxLoop.Controls.Add(this.lblAvailable);
			this.gbxLoop.Controls.Add(this.dgvAvailable);
			this.gbxLoop.Controls.Add(this.lblAddQty);
			this.gbxLoop.Controls.Add(this.txtAddQty);
			this.gbxLoop.Controls.Add(this.butAdd);
			this.gbxLoop.Controls.Add(this.lblPresent);
			this.gbxLoop.Controls.Add(this.dgvPresent);
			this.gbxLoop.Controls.Add(this.butRemove);
			this.gbxLoop.Controls.Add(this.lblLoopIa);
			this.gbxLoop.Controls.Add(this.lblLoopPercent);
			this.gbxLoop.Controls.Add(this.lblLoopState);
			this.gbxLoop.Controls.Add(this.lblLoopLength);
			this.gbxLoop.Location = new System.Drawing.Point(12, 54);
			this.gbxLoop.Name = "gbxLoop";
			this.gbxLoop.Size = new System.Drawing.Size(640, 600);
			this.gbxLoop.TabIndex = 2;
			this.gbxLoop.TabStop = false;
			this.gbxLoop.Text = "Loop";
			// 
			// lblLoopNo
			// 
			this.lblLoopNo.Location = new System.Drawing.Point(12, 24);
			this.lblLoopNo.Name = "lblLoopNo";
			this.lblLoopNo.Size = new System.Drawing.Size(60, 20);
			this.lblLoopNo.TabIndex = 0;
			this.lblLoopNo.Text = "Loop";
			// 
			// nudLoop
			// 
			this.nudLoop.Location = new System.Drawing.Point(76, 22);
			this.nudLoop.Minimum = new decimal(1);
			this.nudLoop.Maximum = new decimal(1);
			this.nudLoop.Name = "nudLoop";
			this.nudLoop.Size = new System.Drawing.Size(50, 20);
			this.nudLoop.TabIndex = 1;
			this.nudLoop.Value = new decimal(1);
			this.nudLoop.ValueChanged += new System.EventHandler(this.nudLoop_ValueChanged);
			// 
			// chkLoopFitted
			// 
			this.chkLoopFitted.Location = new System.Drawing.Point(140, 22);
			this.chkLoopFitted.Name = "chkLoopFitted";
			this.chkLoopFitted.Size = new System.Drawing.Size(100, 22);
			this.chkLoopFitted.TabIndex = 2;
			this.chkLoopFitted.Text = "Fitted";
			this.chkLoopFitted.CheckedChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblRelayIsolators
			// 
			this.lblRelayIsolators.Location = new System.Drawing.Point(12, 52);
			this.lblRelayIsolators.Name = "lblRelayIsolators";
			this.lblRelayIsolators.Size = new System.Drawing.Size(110, 20);
			this.lblRelayIsolators.TabIndex = 3;
			this.lblRelayIsolators.Text = "Relay isolators";
			// 
			// nudRelayIsolators
			// 
			this.nudRelayIsolators.Location = new System.Drawing.Point(126, 50);
			this.nudRelayIsolators.Maximum = new decimal(255);
			this.nudRelayIsolators.Name = "nudRelayIsolators";
			this.nudRelayIsolators.Size = new System.Drawing.Size(50, 20);
			this.nudRelayIsolators.TabIndex = 4;
			this.nudRelayIsolators.ValueChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblFETIsolators
			// 
			this.lblFETIsolators.Location = new System.Drawing.Point(190, 52);
			this.lblFETIsolators.Name = "lblFETIsolators";
			this.lblFETIsolators.Size = new System.Drawing.Size(100, 20);
			this.lblFETIsolators.TabIndex = 5;
			this.lblFETIsolators.Text = "FET isolators";
			// 
			// nudFETIsolators
			// 
			this.nudFETIsolators.Location = new System.Drawing.Point(294, 50);
			this.nudFETIsolators.Maximum = new decimal(255);
			this.nudFETIsolators.Name = "nudFETIsolators";
			this.nudFETIsolators.Size = new System.Drawing.Size(50, 20);
			this.nudFETIsolators.TabIndex = 6;
			this.nudFETIsolators.ValueChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblLoopSplitters
			// 
			this.lblLoopSplitters.Location = new System.Drawing.Point(360, 52);
			this.lblLoopSplitters.Name = "lblLoopSplitters";
			this.lblLoopSplitters.Size = new System.Drawing.Size(100, 20);
			this.lblLoopSplitters.TabIndex = 7;
			this.lblLoopSplitters.Text = "Loop splitters";
			// 
			// nudLoopSplitters
			// 
			this.nudLoopSplitters.Location = new System.Drawing.Point(464, 50);
			this.nudLoopSplitters.Maximum = new decimal(255);
			this.nudLoopSplitters.Name = "nudLoopSplitters";
			this.nudLoopSplitters.Size = new System.Drawing.Size(50, 20);
			this.nudLoopSplitters.TabIndex = 8;
			this.nudLoopSplitters.ValueChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblCable
			// 
			this.lblCable.Location = new System.Drawing.Point(12, 80);
			this.lblCable.Name = "lblCable";
			this.lblCable.Size = new System.Drawing.Size(110, 20);
			this.lblCable.TabIndex = 9;
			this.lblCable.Text = "Cable";
			// 
			// cbxCable
			// 
			this.cbxCable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxCable.Location = new System.Drawing.Point(126, 78);
			this.cbxCable.Name = "cbxCable";
			this.cbxCable.Size = new System.Drawing.Size(120, 21);
			this.cbxCable.TabIndex = 10;
			this.cbxCable.SelectedIndexChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblDistribution
			// 
			this.lblDistribution.Location = new System.Drawing.Point(260, 80);
			this.lblDistribution.Name = "lblDistribution";
			this.lblDistribution.Size = new System.Drawing.Size(120, 20);
			this.lblDistribution.TabIndex = 11;
			this.lblDistribution.Text = "Device distribution";
			// 
			// cbxDistribution
			// 
			this.cbxDistribution.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDistribution.Location = new System.Drawing.Point(384, 78);
			this.cbxDistribution.Name = "cbxDistribution";
			this.cbxDistribution.Size = new System.Drawing.Size(130, 21);
			this.cbxDistribution.TabIndex = 12;
			this.cbxDistribution.SelectedIndexChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblRemoteLEDs
			// 
			this.lblRemoteLEDs.Location = new System.Drawing.Point(12, 108);
			this.lblRemoteLEDs.Name = "lblRemoteLEDs";
			this.lblRemoteLEDs.Size = new System.Drawing.Size(110, 20);
			this.lblRemoteLEDs.TabIndex = 13;
			this.lblRemoteLEDs.Text = "Remote LEDs";
			// 
			// nudRemoteLEDs
			// 
			this.nudRemoteLEDs.Location = new System.Drawing.Point(126, 106);
			this.nudRemoteLEDs.Maximum = new decimal(255);
			this.nudRemoteLEDs.Name = "nudRemoteLEDs";
			this.nudRemoteLEDs.Size = new System.Drawing.Size(50, 20);
			this.nudRemoteLEDs.TabIndex = 14;
			this.nudRemoteLEDs.ValueChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblRemoteLEDCurrent
			// 
			this.lblRemoteLEDCurrent.Location = new System.Drawing.Point(190, 108);
			this.lblRemoteLEDCurrent.Name = "lblRemoteLEDCurrent";
			this.lblRemoteLEDCurrent.Size = new System.Drawing.Size(190, 20);
			this.lblRemoteLEDCurrent.TabIndex = 15;
			this.lblRemoteLEDCurrent.Text = "Remote LED current (mA)";
			// 
			// txtRemoteLEDCurrent
			// 
			this.txtRemoteLEDCurrent.Location = new System.Drawing.Point(384, 106);
			this.txtRemoteLEDCurrent.Name = "txtRemoteLEDCurrent";
			this.txtRemoteLEDCurrent.Size = new System.Drawing.Size(60, 20);
			this.txtRemoteLEDCurrent.TabIndex = 16;
			this.txtRemoteLEDCurrent.TextChanged += new System.EventHandler(this.LoopSetting_Changed);
			// 
			// lblAvailable
			// 
			this.lblAvailable.Location = new System.Drawing.Point(12, 138);
			this.lblAvailable.Name = "lblAvailable";
			this.lblAvailable.Size = new System.Drawing.Size(300, 18);
			this.lblAvailable.TabIndex = 17;
			this.lblAvailable.Text = "Available devices";
			// 
			// dgvAvailable
			// 
			this.dgvAvailable.AllowUserToAddRows = false;
			this.dgvAvailable.AllowUserToDeleteRows = false;
			this.dgvAvailable.AutoGenerateColumns = false;
			this.dgvAvailable.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colAvailableModel, this.colAvailableType });
			this.dgvAvailable.Location = new System.Drawing.Point(12, 158);
			this.dgvAvailable.MultiSelect = false;
			this.dgvAvailable.Name = "dgvAvailable";
			this.dgvAvailable.ReadOnly = true;
			this.dgvAvailable.RowHeadersVisible = false;
			this.dgvAvailable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvAvailable.Size = new System.Drawing.Size(616, 150);
			this.dgvAvailable.TabIndex = 18;
			// 
			// colAvailableModel
			// 
			this.colAvailableModel.DataPropertyName = "Model";
			this.colAvailableModel.HeaderText = ML.Tr("Model");
			this.colAvailableModel.Name = "colAvailableModel";
			this.colAvailableModel.Width = 200;
			// 
			// colAvailableType
			// 
			this.colAvailableType.DataPropertyName = "Type";
			this.colAvailableType.HeaderText = ML.Tr("Device Type");
			this.colAvailableType.Name = "colAvailableType";
			this.colAvailableType.Width = 390;
			// 
			// lblAddQty
			// 
			this.lblAddQty.Location = new System.Drawing.Point(12, 318);
			this.lblAddQty.Name = "lblAddQty";
			this.lblAddQty.Size = new System.Drawing.Size(60, 20);
			this.lblAddQty.TabIndex = 19;
			this.lblAddQty.Text = "Qty";
			// 
			// txtAddQty
			// 
			this.txtAddQty.Location = new System.Drawing.Point(76, 316);
			this.txtAddQty.Name = "txtAddQty";
			this.txtAddQty.Size = new System.Drawing.Size(50, 20);
			this.txtAddQty.TabIndex = 20;
			this.txtAddQty.Text = "1";
			// 
			// butAdd
			// 
			this.butAdd.Location = new System.Drawing.Point(136, 314);
			this.butAdd.Name = "butAdd";
			this.butAdd.Size = new System.Drawing.Size(90, 25);
			this.butAdd.TabIndex = 21;
			this.butAdd.Text = "Add";
			this.butAdd.Click += new System.EventHandler(this.butAdd_Click);
			// 
			// lblPresent
			// 
			this.lblPresent.Location = new System.Drawing.Point(12, 348);
			this.lblPresent.Name = "lblPresent";
			this.lblPresent.Size = new System.Drawing.Size(300, 18);
			this.lblPresent.TabIndex = 22;
			this.lblPresent.Text = "Devices on this loop";
			// 
			// dgvPresent
			// 
			this.dgvPresent.AllowUserToAddRows = false;
			this.dgvPresent.AllowUserToDeleteRows = false;
			this.dgvPresent.AutoGenerateColumns = false;
			this.dgvPresent.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.colPresentRemove, this.colPresentName, this.colPresentQty, this.colPresentQIF, this.colPresentIqsum, this.colPresentIasum });
			this.dgvPresent.Location = new System.Drawing.Point(12, 368);
			this.dgvPresent.Name = "dgvPresent";
			this.dgvPresent.RowHeadersVisible = false;
			this.dgvPresent.Size = new System.Drawing.Size(616, 150);
			this.dgvPresent.TabIndex = 23;
			this.dgvPresent.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvPresent_DataError);
			this.dgvPresent.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvPresent_CellValueChanged);
			// 
			// colPresentRemove
			// 
			this.colPresentRemove.DataPropertyName = "Remove";
			this.colPresentRemove.HeaderText = ML.Tr("Remove");
			this.colPresentRemove.Name = "colPresentRemove";
			this.colPresentRemove.Width = 60;
			// 
			// colPresentName
			// 
			this.colPresentName.DataPropertyName = "Name";
			this.colPresentName.HeaderText = ML.Tr("Device Type");
			this.colPresentName.Name = "colPresentName";
			this.colPresentName.ReadOnly = true;
			this.colPresentName.Width = 266;
			// 
			// colPresentQty
			// 
			this.colPresentQty.DataPropertyName = "Qty";
			this.colPresentQty.HeaderText = ML.Tr("Qty");
			this.colPresentQty.Name = "colPresentQty";
			this.colPresentQty.Width = 60;
			// 
			// colPresentQIF
			// 
			this.colPresentQIF.DataPropertyName = "QIF";
			this.colPresentQIF.HeaderText = ML.Tr("In Fire");
			this.colPresentQIF.Name = "colPresentQIF";
			this.colPresentQIF.ReadOnly = true;
			this.colPresentQIF.Width = 60;
			// 
			// colPresentIqsum
			// 
			this.colPresentIqsum.DataPropertyName = "Iqsum";
			this.colPresentIqsum.DefaultCellStyle.Format = "F2";
			this.colPresentIqsum.HeaderText = ML.Tr("Iq (mA)");
			this.colPresentIqsum.Name = "colPresentIqsum";
			this.colPresentIqsum.ReadOnly = true;
			this.colPresentIqsum.Width = 75;
			// 
			// colPresentIasum
			// 
			this.colPresentIasum.DataPropertyName = "Iasum";
			this.colPresentIasum.DefaultCellStyle.Format = "F2";
			this.colPresentIasum.HeaderText = ML.Tr("Ia (mA)");
			this.colPresentIasum.Name = "colPresentIasum";
			this.colPresentIasum.ReadOnly = true;
			this.colPresentIasum.Width = 75;
			// 
			// butRemove
			// 
			this.butRemove.Location = new System.Drawing.Point(12, 524);
			this.butRemove.Name = "butRemove";
			this.butRemove.Size = new System.Drawing.Size(120, 25);
			this.butRemove.TabIndex = 24;
			this.butRemove.Text = "Remove";
			this.butRemove.Click += new System.EventHandler(this.butRemove_Click);
			// 
			// lblLoopIa
			// 
			this.lblLoopIa.Location = new System.Drawing.Point(12, 556);
			this.lblLoopIa.Name = "lblLoopIa";
			this.lblLoopIa.Size = new System.Drawing.Size(300, 18);
			this.lblLoopIa.TabIndex = 25;
			// 
			// lblLoopPercent
			// 
			this.lblLoopPercent.Location = new System.Drawing.Point(320, 556);
			this.lblLoopPercent.Name = "lblLoopPercent";
			this.lblLoopPercent.Size = new System.Drawing.Size(300, 18);
			this.lblLoopPercent.TabIndex = 26;
			// 
			// lblLoopState
			// 
			this.lblLoopState.Location = new System.Drawing.Point(12, 576);
			this.lblLoopState.Name = "lblLoopState";
			this.lblLoopState.Size = new System.Drawing.Size(300, 18);
			this.lblLoopState.TabIndex = 27;
			// 
			// lblLoopLength
			// 
			this.lblLoopLength.Location = new System.Drawing.Point(320, 576);
			this.lblLoopLength.Name = "lblLoopLength";
			this.lblLoopLength.Size = new System.Drawing.Size(300, 18);
			this.lblLoopLength.TabIndex = 28;
			// 
			// gbxCards
			// 
			this.gbxCards.Controls.Add(this.chkOnboardFitted);
			this.gbxCards.Controls.Add(this.chkAuxFitted);
			this.gbxCards.Controls.Add(this.dgvCards);
			this.gbxCards.Location = new System.Drawing.Point(664, 54);
			this.gbxCards.Name = "gbxCards";
			this.gbxCards.Size = new System.Drawing.Size(308, 262);
			this.gbxCards.TabIndex = 3;
			this.gbxCards.TabStop = false;
			this.gbxCards.Text = "Panel Cards";
			// 
			// chkOnboardFitted
			// 
			this.chkOnboardFitted.Location = new System.Drawing.Point(12, 20);
			this.chkOnboardFitted.Name = "chkOnboardFitted";
			this.chkOnboardFitted.Size = new System.Drawing.Size(140, 22);
			this.chkOnboardFitted.TabIndex = 0;
			this.chkOnboardFitted.Text = "Onboard fitted";
			this.chkOnboardFitted.CheckedChanged += new System.EventHandler(this.chkCardsFitted_CheckedChanged);
			// 
			// chkAuxFitted
			// 
			this.chkAuxFitted.Location = new System.Drawing.Point(160, 20);
			this.chkAuxFitted.Name = "chkAuxFitted";
			this.chkAuxFitted.Size = new System.Drawing.Size(140, 22);
			this.chkAuxFitted.TabIndex = 1;
			this.chkAuxFitted.Text = "Aux fitted";
			this.chkAuxFitted.CheckedChanged += new System.EventHandler(this.chkCardsFitted_CheckedChanged);
			// 
			// dgvCards
			// 
			this.dgvCards.AllowUserToAddRows = false;
			this.dgvCards.AllowUserToDeleteRows = false;
			this.dgvCards.AutoGenerateColumns = false;
			this.dgvCards.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colCardName, this.colCardQty, this.colCardIqsum, this.colCardIasum });
			this.dgvCards.Location = new System.Drawing.Point(12, 46);
			this.dgvCards.Name = "dgvCards";
			this.dgvCards.RowHeadersVisible = false;
			this.dgvCards.Size = new System.Drawing.Size(284, 204);
			this.dgvCards.TabIndex = 2;
			this.dgvCards.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dgvCards_CellBeginEdit);
			this.dgvCards.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvCards_CellValueChanged);
			// 
			// colCardName
			// 
			this.colCardName.DataPropertyName = "Name";
			this.colCardName.HeaderText = ML.Tr("Name");
			this.colCardName.Name = "colCardName";
			this.colCardName.ReadOnly = true;
			this.colCardName.Width = 112;
			// 
			// colCardQty
			// 
			this.colCardQty.DataPropertyName = "Qty";
			this.colCardQty.HeaderText = ML.Tr("Qty");
			this.colCardQty.Name = "colCardQty";
			this.colCardQty.Width = 40;
			// 
			// colCardIqsum
			// 
			this.colCardIqsum.DataPropertyName = "Iqsum";
			this.colCardIqsum.HeaderText = ML.Tr("Iq (mA)");
			this.colCardIqsum.Name = "colCardIqsum";
			this.colCardIqsum.Width = 64;
			// 
			// colCardIasum
			// 
			this.colCardIasum.DataPropertyName = "Iasum";
			this.colCardIasum.HeaderText = ML.Tr("Ia (mA)");
			this.colCardIasum.Name = "colCardIasum";
			this.colCardIasum.Width = 64;
			// 
			// ctlSummary
			// 
			this.ctlSummary.Location = new System.Drawing.Point(664, 322);
			this.ctlSummary.Name = "ctlSummary";
			this.ctlSummary.Size = new System.Drawing.Size(308, 332);
			this.ctlSummary.TabIndex = 4;
			// 
			// printDialog
			// 
			this.printDialog.UseEXDialog = true;
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = ML.Tr("Calculation files") + " (*.talverio)|*.talverio";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.DefaultExt = "talverio";
			this.saveFileDialog.Filter = ML.Tr("Calculation files") + " (*.talverio)|*.talverio";
			// 
			// TfrmMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(984, 664);
			this.Controls.Add(this.lblPanel);
			this.Controls.Add(this.gbxLoop);
			this.Controls.Add(this.gbxCards);
			this.Controls.Add(this.ctlSummary);
			this.Controls.Add(this.mnuMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MainMenuStrip = this.mnuMain;
			this.MaximizeBox = false;
			this.Name = "TfrmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.TfrmMain_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TfrmMain_FormClosing);
			this.mnuMain.ResumeLayout(false);
			this.mnuMain.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudLoop)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRelayIsolators)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudFETIsolators)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLoopSplitters)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudRemoteLEDs)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvAvailable)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.dgvPresent)).EndInit();
			this.gbxLoop.ResumeLayout(false);
			this.gbxLoop.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvCards)).EndInit();
			this.gbxCards.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void TfrmMain_Load(object sender, System.EventArgs e)
		{
			// The title goes on the first open form, which this window is once it is loaded.
			global.UpdateCaption(false);
		}

		/// <summary>
		/// Shows the wizard and, on OK, makes global.facp the new calculation of the chosen panel and
		/// loop card. Cancel leaves the previous calculation in place.
		/// </summary>
		public DialogResult InitCalculation(bool preset_to_expert, bool refresh_loop_cards, string filename, string operating_mode)
		{
			DialogResult result = frmWizard.ShowDialog(preset_to_expert, refresh_loop_cards, operating_mode);
			if (result == DialogResult.OK)
			{
				DataRowView panel = frmWizard.Panel;
				DataRowView card = frmWizard.LoopCard;

				// Loaded first because the panel constructor is passed db.tblLpBoosterEfficiency
				// by ref.
				db.LoadBoosterEfficiencyData((string)card["Booster BPCS"], (float)card["Vs"]);
				// Columns holding an int are unboxed as int before the enum or uint cast, because
				// unboxing straight to another type throws InvalidCastException.
				global.facp = new TPanel((string)panel["Panel Name"], (TPanelType)(int)panel["Panel Type"], (float)panel["Ilimit"],
						(float)panel["Base Iq"], (float)panel["Base Ia"], (byte)panel["Max Ah"], (byte)panel["Ext PSU Max Ah"],
						(TLpProtocol)(int)card["Protocol ID"],
						new TLoopCard((float)card["Vs"], (float)card["Vse"], (float)card["Vlc"], (float)card["Rlc"], (float)card["Kqdf"],
									  (float)card["Kadf"], (float)card["Imax"], (float)card["Icard"], (string)card["Name"]),
						(byte)(int)panel["Loop Qty"], (byte)card["Max Devices"], (uint)(int)card["Booster Limit"], (byte)card["Max LEDs"],
						(float)card["Iled"], ref db.tblLpBoosterEfficiency, (float)panel["Boost Limit"], (bool)panel["Has Boost Limit"],
						(byte)card["Loop Splitters"], (float)card["Iloop Splitter"], (float)card["Iremote LED"]);

				// Every loop gets the same isolator currents and resistances from the card row.
				foreach (TLoop loop in global.facp.Loop)
				{
					loop.FETIsolator.Current = (float)card["FET Iq"];
					loop.FETIsolator.Resistance = (float)card["FET R"];
					loop.RelayIsolator.Current = (float)card["Relay Iq"];
					loop.RelayIsolator.Resistance = (float)card["Relay R"];
				}

				// Device data is chosen by the new panel's protocol and by global.operating_mode,
				// not by the operating_mode parameter, which only goes to the wizard.
				db.LoadProtocolDeviceData(global.facp.Loop.Protocol, global.operating_mode);

				foreach (DataRowView row in db.tblPanelOptCard.DefaultView)
				{
					// A card whose currents are typed in counts as one unit carrying those currents.
					bool man_current = (bool)row["ManCurrent"];
					// A ManCurrent card starts with quantity 1, any other with 0; the double Iq
					// and Ia columns are narrowed to float.
					TDevice device = new TDevice((uint)(int)row["Card ID"], (byte)(man_current ? 1 : 0), 0,
							(float)(double)row["Iq"], (float)(double)row["Ia"], (short)row["Ilimit"], 0, false, false,
							(string)row["Name"], false, 0, (bool)row["UseAsAux"], false, 0);
					if (device.UseAsAux)
						global.facp.Aux.AddDevice(device);
					else
						global.facp.Onboard.AddDevice(device);
				}

				// New passes "", so the first Save asks for a file name.
				global.filename = filename;
				ShowCalculation();
				// false shows the new calculation as unchanged.
				global.UpdateCaption(false);
			}
			else
			{
				// The wizard reloads the card rows of the panel it shows; they get the calculation's
				// values back.
				ShowCards();
			}
			return result;
		}

		private TLoop CurrentLoop
		{
			// Loops are indexed from 1, matching nudLoop's minimum of 1; this only works once
			// global.facp is set.
			get { return global.facp.Loop[(byte)nudLoop.Value]; }
		}

		private void ShowCalculation()
		{
			// With no calculation the groups are disabled and nothing below runs, so no code
			// touches global.facp.
			bool calculation = (global.facp != null);
			gbxLoop.Enabled = calculation;
			gbxCards.Enabled = calculation;
			ctlSummary.Enabled = calculation;
			mnuSave.Enabled = calculation;
			mnuSaveAs.Enabled = calculation;
			mnuPrint.Enabled = calculation;
			if (!calculation)
				return;

			foreach (TLoop loop in global.facp.Loop)
			{
				// A file gives the cable by its cross-sectional area only.
				foreach (DataRow cable in db.tblCable.Rows)
				{
					// The floats are compared exactly; a loop whose area matches no row keeps its
					// current resistances.
					if ((float)cable["CSA"] == loop.Cable.CrossSectionalArea)
						SetCable(loop, cable);
				}
			}

			global.ui_being_updated = true;
			// The device and card columns exist once the first calculation has loaded them.
			dgvAvailable.DataSource = db.bsLpDeviceNotPresent;
			dgvPresent.DataSource = db.bsLpDevicePresent;
			dgvCards.DataSource = db.tblPanelOptCard.DefaultView;
			lblPanel.Text = ML.Tr("Panel") + ": " + global.facp.Name + ",  " + global.facp.Loop.Count + " " + ML.Tr("Loop(s)") + ",  "
							+ global.facp.Loop[1].Spec.Name + " (" + global.facp.Loop.ProtocolName + ")";
			colAvailableModel.Visible = (global.operating_mode == global.TOperatingMode.expert_mode);
			// Loop 1 is shown first, and ValueChanged is ignored while the flag is set, so
			// ShowLoop runs only once, at the end.
			nudLoop.Value = 1;
			nudLoop.Maximum = global.facp.Loop.Count;
			chkOnboardFitted.Checked = global.facp.Onboard.Fitted;
			chkAuxFitted.Checked = global.facp.Aux.Fitted;
			global.ui_being_updated = false;

			// ShowLoop ends in RefreshResults, which also refreshes the summary labels that
			// ctlSummary.ShowCalculation has already filled.
			ShowCards();
			ctlSummary.ShowCalculation();
			ShowLoop();
		}

		private static void SetCable(TLoop loop, DataRow cable)
		{
			loop.Cable.CrossSectionalArea = (float)cable["CSA"];
			loop.Cable.ResistanceAt20C = (float)cable["RC20"];
			loop.Cable.ResistanceChangePerDegree = (float)cable["RCTC"];
		}

		/// <summary>
		/// Shows the settings of the chosen loop, and its devices in the shared device rows.
		/// </summary>
		private void ShowLoop()
		{
			TLoop loop = CurrentLoop;
			global.ui_being_updated = true;
			chkLoopFitted.Checked = loop.Fitted;
			nudRelayIsolators.Value = loop.RelayIsolator.Quantity;
			nudFETIsolators.Value = loop.FETIsolator.Quantity;
			nudLoopSplitters.Value = loop.LoopSplitter.Quantity;
			nudRemoteLEDs.Value = loop.RemoteLED.Quantity;
			txtRemoteLEDCurrent.Text = loop.RemoteLED.Current.ToString();
			// Matches on CSA, the combo box's ValueMember.
			cbxCable.SelectedValue = loop.Cable.CrossSectionalArea;
			// Inverts the Kse rule: Kse 0.75 gives (1 - 0.75) / 0.125 = 2, which is "Average";
			// Round absorbs float error.
			cbxDistribution.SelectedIndex = (int)Math.Round((1.0F - loop.Kse) / 0.125F);

			// Each device row is reset for this loop: Remove is cleared, and InGrid is true only
			// when this loop holds the device. Name and Qty are rewritten only for those devices.
			foreach (DataRow row in db.tblLpDevice.Rows)
			{
				TDevice device = loop.GetDevice((uint)(int)row["DXDBRef"]);
				row["Remove"] = false;
				row["InGrid"] = (device != null);
				if (device != null)
				{
					row["Name"] = device.GetName;
					row["Qty"] = device.Quantity;
				}
			}
			global.ui_being_updated = false;
			// Runs after the flag is cleared, with the rows already filled for this loop.
			RefreshResults();
		}

		/// <summary>
		/// Puts the quantities and currents of the panel's card devices into the card rows.
		/// </summary>
		private void ShowCards()
		{
			// The wizard's cancel path can call this before any calculation exists.
			if (global.facp == null)
				return;
			global.ui_being_updated = true;
			foreach (DataRow card in db.tblPanelOptCard.Rows)
			{
				TDevice device = CardDevice(card);
				// Rows whose card is in neither list, or whose device is not Used, keep their
				// values.
				if (device != null && device.Used)
					ShowCard(card, device);
			}
			global.ui_being_updated = false;
		}

		private static void ShowCard(DataRow card, TDevice device)
		{
			// A ManCurrent card keeps the quantity in its row; values are written as text, for
			// example 3.5 as "3.50".
			if (!(bool)card["ManCurrent"])
				card["Qty"] = device.Quantity.ToString();
			card["Iqsum"] = device.Iq.ToString("F2");
			card["Iasum"] = device.Ia.ToString("F2");
		}

		private static TDevice CardDevice(DataRow card)
		{
			uint id = (uint)(int)card["Card ID"];
			// Onboard is searched first, then Aux; the result is null when the card is in neither.
			TDevice device = global.facp.Onboard.GetDevice(id);
			if (device == null)
				device = global.facp.Aux.GetDevice(id);
			return device;
		}

		/// <summary>
		/// Shows the chosen loop's results and each device's count and currents in alarm, then the
		/// summary.
		/// </summary>
		private void RefreshResults()
		{
			TLoop loop = CurrentLoop;
			lblLoopIa.Text = ML.Tr("Alarm current") + ": " + loop.Ia.ToString("F2") + " " + ML.Tr("mA");
			lblLoopPercent.Text = ML.Tr("Maximum Current Used") + ": " + loop.PercentageOfAvailableIaUsed.ToString("F1") + "% " + ML.Tr("of") + " " + loop.Spec.Imax + " " + ML.Tr("mA");
			lblLoopState.Text = ML.Tr("Result") + ": " + TctlSummary.StateText(loop.State);
			lblLoopState.ForeColor = loop.State == TCondition.pass ? Color.DarkGreen : Color.Red;
			lblLoopLength.Text = ML.Tr("Maximum Length") + ": " + loop.MaximumLengthInMeters() + " " + ML.Tr("metres");

			// The writes below change bound rows, and the flag keeps CellValueChanged from
			// treating them as edits.
			global.ui_being_updated = true;
			foreach (DataRowView row in db.dvLpDevicePresent)
			{
				TDevice device = loop.GetDevice((uint)(int)row["DXDBRef"]);
				row.Row["QIF"] = device.QuantityInAlarm;
				row.Row["Iqsum"] = device.Iq;
				row.Row["Iasum"] = device.Ia;
			}
			// Mono's grids lose step with a filtered view when a row leaves it, so both are
			// rebuilt from their views.
			db.bsLpDevicePresent.ResetBindings(false);
			db.bsLpDeviceNotPresent.ResetBindings(false);
			global.ui_being_updated = false;
			ctlSummary.RefreshResults();
		}

		private void Changed()
		{
			RefreshResults();
			global.UpdateCaption(true);
		}

		private void nudLoop_ValueChanged(object sender, System.EventArgs e)
		{
			// Only redraws; switching loops changes no data, so the caption is left alone.
			if (!global.ui_being_updated)
				ShowLoop();
		}

		/// <summary>
		/// One handler serves every loop control and reads all of them back, so any single edit
		/// rewrites every setting of the current loop. The byte casts fit because each up-down
		/// control has a maximum of 255.
		/// </summary>
		private void LoopSetting_Changed(object sender, System.EventArgs e)
		{
			if (global.ui_being_updated)
				return;
			TLoop loop = CurrentLoop;
			loop.Fitted = chkLoopFitted.Checked;
			loop.RelayIsolator.Quantity = (byte)nudRelayIsolators.Value;
			loop.FETIsolator.Quantity = (byte)nudFETIsolators.Value;
			loop.LoopSplitter.Quantity = (byte)nudLoopSplitters.Value;
			loop.RemoteLED.Quantity = (byte)nudRemoteLEDs.Value;
			float current;
			// A current that is not a number leaves the previous one.
			if (float.TryParse(txtRemoteLEDCurrent.Text, out current))
				loop.RemoteLED.Current = current;
			if (cbxCable.SelectedItem != null)
				SetCable(loop, ((DataRowView)cbxCable.SelectedItem).Row);
			if (cbxDistribution.SelectedIndex >= 0)
				loop.Kse = 1.0F - 0.125F * cbxDistribution.SelectedIndex;
			Changed();
		}

		private void butAdd_Click(object sender, System.EventArgs e)
		{
			byte qty;
			// The device is the current row of the binding source of devices not on the loop; a
			// quantity that is not 0 to 255 does nothing.
			DataRowView device = db.bsLpDeviceNotPresent.Current as DataRowView;
			if (device != null && byte.TryParse(txtAddQty.Text, out qty))
			{
				db.AddDevice((byte)nudLoop.Value, device, qty);
				Changed();
			}
		}

		private void butRemove_Click(object sender, System.EventArgs e)
		{
			// Commits a pending tick in the grid into its row before the rows are read.
			dgvPresent.EndEdit();
			db.bsLpDevicePresent.EndEdit();
			// Ticked rows are collected first and changed only after the walk over the view has
			// ended.
			ArrayList ticked = new ArrayList();
			foreach (DataRowView row in db.dvLpDevicePresent)
			{
				// The is-test skips a Remove that is not a bool, such as DBNull.
				if (row["Remove"] is bool && (bool)row["Remove"])
					ticked.Add(row.Row);
			}
			foreach (DataRow row in ticked)
			{
				CurrentLoop.RemoveDevice((uint)(int)row["DXDBRef"]);
				row["Remove"] = false;
				row["InGrid"] = false;
			}
			// Nothing is redrawn or marked as changed when no row was ticked.
			if (ticked.Count > 0)
				Changed();
		}

		/// <summary>
		/// A quantity that is not a number is refused without a message and the cell keeps its value.
		/// </summary>
		private void dgvPresent_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Stops the grid's own error report; CancelEdit restores the cell.
			e.ThrowException = false;
			dgvPresent.CancelEdit();
		}

		private void dgvPresent_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Only edits to the quantity column change the model.
			if (global.ui_being_updated || e.RowIndex < 0 || e.ColumnIndex != colPresentQty.Index)
				return;
			DataRowView row = (DataRowView)dgvPresent.Rows[e.RowIndex].DataBoundItem;
			TDevice device = CurrentLoop.GetDevice((uint)(int)row["DXDBRef"]);
			// A file holds a loop device's quantity as a byte, so a larger one puts the old one back.
			if (!(row["Qty"] is ushort) || (ushort)row["Qty"] > byte.MaxValue)
			{
				// Writing the old quantity back raises this event again, which the flag makes
				// return at once; a typed 300, for example, shows the device's quantity again.
				global.ui_being_updated = true;
				row["Qty"] = device.Quantity;
				global.ui_being_updated = false;
				return;
			}
			CurrentLoop.UpdateDeviceQuantity(device.DeviceID, (ushort)row["Qty"]);
			Changed();
		}

		/// <summary>
		/// A card's quantity is typed unless its currents are typed (ManCurrent).
		/// </summary>
		private void dgvCards_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			DataRowView card = (DataRowView)dgvCards.Rows[e.RowIndex].DataBoundItem;
			// Editing is cancelled when the column being Qty equals ManCurrent: Qty with
			// ManCurrent false is allowed, Qty with ManCurrent true is cancelled, and for Iq or Ia
			// it is the other way round.
			e.Cancel = ((e.ColumnIndex == colCardQty.Index) == (bool)card["ManCurrent"]);
		}

		/// <summary>
		/// Hands a typed quantity (up to MaxQty) or current on to the card's device, then shows what
		/// the device holds, so a refused value is put back.
		/// </summary>
		private void dgvCards_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (global.ui_being_updated || e.RowIndex < 0)
				return;
			DataRowView card = (DataRowView)dgvCards.Rows[e.RowIndex].DataBoundItem;
			TDevice device = CardDevice(card.Row);
			// Updates go to the list that CardDevice found the device in, chosen by UseAsAux.
			TDeviceList list = device.UseAsAux ? global.facp.Aux : global.facp.Onboard;
			// Reads the edited value from the row through the column's DataPropertyName.
			string text = Convert.ToString(card[dgvCards.Columns[e.ColumnIndex].DataPropertyName]);
			byte qty;
			float current;
			if (e.ColumnIndex == colCardQty.Index)
			{
				// With MaxQty 4, "4" is accepted and "5" is ignored.
				if (byte.TryParse(text, out qty) && qty <= (byte)card["MaxQty"])
					list.UpdateDeviceQuantity(device.DeviceID, qty);
			}
			else if (float.TryParse(text, out current) && current >= 0)
			{
				if (e.ColumnIndex == colCardIqsum.Index)
					list.UpdateDeviceIqCurrent(device.DeviceID, current);
				else
					list.UpdateDeviceIaCurrent(device.DeviceID, current);
			}
			global.ui_being_updated = true;
			ShowCard(card.Row, device);
			global.ui_being_updated = false;
			// Changed runs even for a refused value, which still marks the calculation as changed.
			Changed();
		}

		private void chkCardsFitted_CheckedChanged(object sender, System.EventArgs e)
		{
			if (global.ui_being_updated)
				return;
			// Both boxes share this handler and both flags are rewritten on each change.
			global.facp.Onboard.Fitted = chkOnboardFitted.Checked;
			global.facp.Aux.Fitted = chkAuxFitted.Checked;
			Changed();
		}

		/// <summary>
		/// Asks to save unsaved changes; false when the user cancels.
		/// </summary>
		private bool ChangesHandled()
		{
			DialogResult answer = global.ChangesNeedSaving();
			if (answer == DialogResult.Yes)
				return Save(false);
			return (answer != DialogResult.Cancel);
		}

		private bool Save(bool ask_name)
		{
			string filename = global.filename;
			// Save As always asks; Save asks only when there is no file name yet.
			if (ask_name || string.IsNullOrEmpty(filename))
			{
				if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
					return false;
				filename = saveFileDialog.FileName;
			}
			io.Export.XMLFile(this, filename);
			// The name and the unchanged caption are set after Export returns.
			global.filename = filename;
			global.UpdateCaption(false);
			return true;
		}

		private void mnuNew_Click(object sender, System.EventArgs e)
		{
			if (!ChangesHandled())
				return;
			// An import leaves the panel and card lists filtered to its own panel and card.
			db.dvPanel.RowFilter = "";
			db.dvPanelLpCard.RowFilter = "";
			// Arguments: no expert preset, refresh the loop cards, no file name and no operating
			// mode; a cancelled wizard keeps the old calculation.
			InitCalculation(false, true, "", "");
		}

		private void mnuOpen_Click(object sender, System.EventArgs e)
		{
			if (!ChangesHandled() || openFileDialog.ShowDialog(this) != DialogResult.OK)
				return;
			bool opened = io.Import.XMLFile(this, openFileDialog.FileName);
			// Runs even when the import fails, so the window shows whatever global.facp holds
			// afterwards.
			ShowCalculation();
			if (opened)
				global.UpdateCaption(false);
			else
				MessageBox.Show(ML.Tr("The file could not be opened."), ML.Tr("ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void mnuSave_Click(object sender, System.EventArgs e)
		{
			Save(false);
		}

		private void mnuSaveAs_Click(object sender, System.EventArgs e)
		{
			Save(true);
		}

		private void mnuPrint_Click(object sender, System.EventArgs e)
		{
			if (printDialog.ShowDialog(this) == DialogResult.OK)
				Report.Print(this);
		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void TfrmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Exit goes through Close and so also reaches this check.
			if (!ChangesHandled())
				e.Cancel = true;
		}
	}
}
