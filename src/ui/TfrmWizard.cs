/*
 * A modal dialog where the user picks a panel model, one of its loop cards and, unless that choice
 * is hidden, an operating mode. InitDAControls binds the model list to db.dvPanel once, and every
 * model change rebuilds the card list from db.dvPanelLpCard after db loads that panel's card
 * lists. ShowDialog lays out the form, skips showing it when there is one panel and one card, and
 * on OK may write the chosen mode to global.operating_mode. Cancel restores the selections saved
 * by the last later call of InitDAControls.
 */
namespace talverio.ui
{
	using System;
	using System.Drawing;
	using System.Data;
	using System.ComponentModel;
	using System.Windows.Forms;

	
	public class TfrmWizard : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button butOk;
		private System.Windows.Forms.Button butCancel;
		private System.Windows.Forms.Label lblModel;
		private System.Windows.Forms.ComboBox cbxModel;
		private System.Windows.Forms.ComboBox cbxDriver;
		private System.Windows.Forms.Label lblLoopDriver;
		private System.Windows.Forms.GroupBox gbxPanel;
		private System.Windows.Forms.GroupBox gbxMode;
		private System.Windows.Forms.RadioButton rbtBasic;
		private System.Windows.Forms.RadioButton rbtExpert;

		/// <summary>
		/// Indices saved on re-initialisation so Cancel can put them back; both stay 0 until then.
		/// </summary>
		int old_panel_index;
		int old_card_index;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		public TfrmWizard()
		{
			// Required for Win Form Designer support
			InitializeComponent();
			ML.Tr(this);

			Visible = false;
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
			this.gbxPanel = new System.Windows.Forms.GroupBox();
			this.cbxDriver = new System.Windows.Forms.ComboBox();
			this.lblLoopDriver = new System.Windows.Forms.Label();
			this.cbxModel = new System.Windows.Forms.ComboBox();
			this.lblModel = new System.Windows.Forms.Label();
			this.butOk = new System.Windows.Forms.Button();
			this.butCancel = new System.Windows.Forms.Button();
			this.gbxMode = new System.Windows.Forms.GroupBox();
			this.rbtExpert = new System.Windows.Forms.RadioButton();
			this.rbtBasic = new System.Windows.Forms.RadioButton();
			this.gbxPanel.SuspendLayout();
			this.gbxMode.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxPanel
			// 
			this.gbxPanel.Controls.Add(this.cbxDriver);
			this.gbxPanel.Controls.Add(this.lblLoopDriver);
			this.gbxPanel.Controls.Add(this.cbxModel);
			this.gbxPanel.Controls.Add(this.lblModel);
			this.gbxPanel.Location = new System.Drawing.Point(12, 100);
			this.gbxPanel.Name = "gbxPanel";
			this.gbxPanel.Size = new System.Drawing.Size(328, 112);
			this.gbxPanel.TabIndex = 0;
			this.gbxPanel.TabStop = false;
			this.gbxPanel.Text = "Panel";
			// 
			// cbxDriver
			// 
			this.cbxDriver.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDriver.ItemHeight = 13;
			this.cbxDriver.Location = new System.Drawing.Point(144, 70);
			this.cbxDriver.Name = "cbxDriver";
			this.cbxDriver.Size = new System.Drawing.Size(156, 21);
			this.cbxDriver.TabIndex = 6;
			// 
			// lblLoopDriver
			// 
			this.lblLoopDriver.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblLoopDriver.Location = new System.Drawing.Point(16, 64);
			this.lblLoopDriver.Name = "lblLoopDriver";
			this.lblLoopDriver.Size = new System.Drawing.Size(124, 37);
			this.lblLoopDriver.TabIndex = 5;
			this.lblLoopDriver.Text = "Loop Card(s)";
			this.lblLoopDriver.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxModel
			// 
			this.cbxModel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxModel.Location = new System.Drawing.Point(144, 24);
			this.cbxModel.Name = "cbxModel";
			this.cbxModel.Size = new System.Drawing.Size(156, 21);
			this.cbxModel.TabIndex = 4;
			this.cbxModel.SelectedIndexChanged += new System.EventHandler(this.cbxModel_SelectedIndexChanged);
			// 
			// lblModel
			// 
			this.lblModel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblModel.Location = new System.Drawing.Point(16, 16);
			this.lblModel.Name = "lblModel";
			this.lblModel.Size = new System.Drawing.Size(124, 36);
			this.lblModel.TabIndex = 1;
			this.lblModel.Text = "Panel Model";
			this.lblModel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// butOk
			// 
			this.butOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.butOk.Location = new System.Drawing.Point(86, 218);
			this.butOk.Name = "butOk";
			this.butOk.Size = new System.Drawing.Size(75, 25);
			this.butOk.TabIndex = 1;
			this.butOk.Text = ML.Tr("OK");
			this.butOk.Click += new System.EventHandler(this.butOk_Click);
			// 
			// butCancel
			// 
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.Location = new System.Drawing.Point(194, 218);
			this.butCancel.Name = "butCancel";
			this.butCancel.Size = new System.Drawing.Size(75, 25);
			this.butCancel.TabIndex = 2;
			this.butCancel.Text = ML.Tr("Cancel");
			this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
			// 
			// gbxMode
			// 
			this.gbxMode.Controls.Add(this.rbtExpert);
			this.gbxMode.Controls.Add(this.rbtBasic);
			this.gbxMode.Location = new System.Drawing.Point(12, 8);
			this.gbxMode.Name = "gbxMode";
			this.gbxMode.Size = new System.Drawing.Size(328, 88);
			this.gbxMode.TabIndex = 3;
			this.gbxMode.TabStop = false;
			this.gbxMode.Text = "Operating Mode";
			// 
			// rbtExpert
			// 
			this.rbtExpert.Checked = true;
			this.rbtExpert.Location = new System.Drawing.Point(144, 36);
			this.rbtExpert.Name = "rbtExpert";
			this.rbtExpert.Size = new System.Drawing.Size(104, 24);
			this.rbtExpert.TabIndex = 1;
			this.rbtExpert.TabStop = true;
			this.rbtExpert.Text = "Expert";
			// 
			// rbtBasic
			// 
			this.rbtBasic.Location = new System.Drawing.Point(12, 36);
			this.rbtBasic.Name = "rbtBasic";
			this.rbtBasic.Size = new System.Drawing.Size(104, 24);
			this.rbtBasic.TabIndex = 0;
			this.rbtBasic.Text = "Basic";
			// 
			// TfrmWizard
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(354, 252);
			this.ControlBox = false;
			this.Controls.Add(this.gbxMode);
			this.Controls.Add(this.butCancel);
			this.Controls.Add(this.butOk);
			this.Controls.Add(this.gbxPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TfrmWizard";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = ML.Tr("New Calculation");
			this.TopMost = true;
			this.Load += new System.EventHandler(this.TfrmWizard_Load);
			this.gbxPanel.ResumeLayout(false);
			this.gbxMode.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void TfrmWizard_Load(object sender, System.EventArgs e)
		{
			rbtExpert.Checked = true;
		}

		public void InitDAControls(bool refresh_loop_cards)
		{
			// The first call binds the model list and forces a card rebuild; later calls only save
			// the current selections.
			if( cbxModel.DataSource == null )
			{
				db.dvPanel.Sort = "Panel Sequence";
				cbxModel.DataSource = db.dvPanel;
				cbxModel.DisplayMember = "Panel Name";
				cbxModel.ValueMember = "Panel BPCS";
				refresh_loop_cards = true;
			}
			else
			{
				old_panel_index = cbxModel.SelectedIndex;
				old_card_index = cbxDriver.SelectedIndex;
			}
			// The handler is called directly so the card list is rebuilt even when the selected
			// index does not change.
			if( refresh_loop_cards && cbxModel.SelectedIndex < 0 ) cbxModel.SelectedIndex = 0;
			cbxModel_SelectedIndexChanged( this, new EventArgs() );
		}

		private void InitDialog( bool preset_to_expert, bool refresh_loop_cards )
		{
			// init controls
			InitDAControls( refresh_loop_cards );
			// init mode
			if( preset_to_expert )
			{
				rbtExpert.Checked = true;
				gbxMode.Visible = false;
				// With the mode box hidden, the panel group takes its place and the form shrinks
				// to 43 pixels below the buttons.
				gbxPanel.Top = gbxMode.Top;
				butCancel.Top = gbxPanel.Bottom + 6;
				butOk.Top = butCancel.Top;
				Height = butCancel.Bottom + 43;
			}
			else
			{
				gbxPanel.Top = gbxMode.Bottom + 4;
				butCancel.Top = gbxPanel.Bottom + 6;
				butOk.Top = butCancel.Top;
				Height = butCancel.Bottom + 43;
				gbxMode.Visible = true;
			}
		}
	
		public DialogResult ShowDialog( bool preset_to_expert, bool refresh_loop_cards, string operating_mode )
		{
			InitDialog( preset_to_expert, refresh_loop_cards );
			DialogResult d;
			// With one panel and one card there is nothing to choose, so OK is returned without
			// showing the form.
			if( db.dvPanel.Count == 1 && db.dvPanelLpCard.Count == 1 )
			{
				d = DialogResult.OK;
			}
			else
			{
				d = base.ShowDialog();
			}
			// A non-empty operating_mode leaves global.operating_mode untouched.
			if( d == DialogResult.OK && operating_mode == "" )
			{
				if( rbtExpert.Checked )
				{
					global.operating_mode = global.TOperatingMode.expert_mode;
				}
				else
				{
					global.operating_mode = global.TOperatingMode.basic_mode;
				}
			}
			return d;
		}

		private void cbxModel_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string s = cbxModel.SelectedValue as string;
			// Unbinding first leaves the card list empty when no model value is selected.
			cbxDriver.DataSource = null;			
			if( s != null )
			{
				db.SetOemPanelLoopCardList( s );
				db.SetPanelOptionalCards( s );
				// Only OEM 1 cards are kept outside ZX-CT when several exist, or inside ZX-CT when
				// Honeywell is not included.
				if( (global.invokationSrc != "ZX-CT" && db.dvPanelLpCard.Count > 1) ||
					(global.invokationSrc == "ZX-CT" && ! global.bHoneywellInclude) )
				{
					db.dvPanelLpCard.RowFilter =  "[OEM NO]=" + 1;
				}
				db.dvPanelLpCard.Sort = "Card Sequence";
				cbxDriver.DataSource = db.dvPanelLpCard;
				cbxDriver.DisplayMember = "Name";
				cbxDriver.ValueMember = "Card BPCS";
				// OK is enabled only when the chosen model lists at least one card.
				butOk.Enabled = cbxDriver.Items.Count > 0;
			}
			else
			{
				butOk.Enabled = false;
			}
		}

		public DataRowView Panel
		{
			// Null when no model is selected.
			get { return (DataRowView) cbxModel.SelectedItem; }
		}

		public DataRowView LoopCard
		{
			get { return (DataRowView) cbxDriver.SelectedItem; }
		}

		public string PanelName
		{
			get { return cbxModel.Text; }
		}

		private void butCancel_Click(object sender, System.EventArgs e)
		{
			cbxModel.SelectedIndex = old_panel_index;  
			cbxDriver.SelectedIndex = old_card_index;
		}

		private void butOk_Click(object sender, System.EventArgs e)
		{

		}
	}
}
