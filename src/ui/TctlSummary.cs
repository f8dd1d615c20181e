/*
 * Shows and edits the battery standby and alarm times and the external PSU flag, and shows the
 * currents, loads, battery capacities and overall state of global.facp. ShowCalculation copies the
 * model into the input controls while global.ui_being_updated is set, so that the change handlers
 * ignore these writes. It then calls RefreshResults, which rewrites the result labels. When the
 * flag is clear, each handler writes the new value back and calls Changed, which redraws the
 * results and marks the calculation as changed in the caption. The main window calls
 * ShowCalculation and RefreshResults.
 */
namespace talverio.ui
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using talverio.logic;

	/// <summary>
	/// Battery times, the external PSU and the panel's results, shown on the main window.
	/// </summary>
	public class TctlSummary : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox gbxSummary;
		private System.Windows.Forms.Label lblTimeInQuiescent;
		private System.Windows.Forms.TextBox txtTimeInQuiescent;
		private System.Windows.Forms.Label lblTimeInAlarm;
		private System.Windows.Forms.TextBox txtTimeInAlarm;
		private System.Windows.Forms.CheckBox chkExtPsu;
		private System.Windows.Forms.Label lblIbq;
		private System.Windows.Forms.Label lblIba;
		private System.Windows.Forms.Label lblPsuLoad;
		private System.Windows.Forms.Label lblBoosterLoad;
		private System.Windows.Forms.Label lblBatteryCapacity;
		private System.Windows.Forms.Label lblState;

		public TctlSummary()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.gbxSummary = new System.Windows.Forms.GroupBox();
			this.lblTimeInQuiescent = new System.Windows.Forms.Label();
			this.txtTimeInQuiescent = new System.Windows.Forms.TextBox();
			this.lblTimeInAlarm = new System.Windows.Forms.Label();
			this.txtTimeInAlarm = new System.Windows.Forms.TextBox();
			this.chkExtPsu = new System.Windows.Forms.CheckBox();
			this.lblIbq = new System.Windows.Forms.Label();
			this.lblIba = new System.Windows.Forms.Label();
			this.lblPsuLoad = new System.Windows.Forms.Label();
			this.lblBoosterLoad = new System.Windows.Forms.Label();
			this.lblBatteryCapacity = new System.Windows.Forms.Label();
			this.lblState = new System.Windows.Forms.Label();
			this.gbxSummary.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbxSummary
			// 
			this.gbxSummary.Controls.Add(this.lblTimeInQuiescent);
			this.gbxSummary.Controls.Add(this.txtTimeInQuiescent);
			this.gbxSummary.Controls.Add(this.lblTimeInAlarm);
			this.gbxSummary.Controls.Add(this.txtTimeInAlarm);
			this.gbxSummary.Controls.Add(this.chkExtPsu);
			this.gbxSummary.Controls.Add(this.lblIbq);
			this.gbxSummary.Controls.Add(this.lblIba);
			this.gbxSummary.Controls.Add(this.lblPsuLoad);
			this.gbxSummary.Controls.Add(this.lblBoosterLoad);
			this.gbxSummary.Controls.Add(this.lblBatteryCapacity);
			this.gbxSummary.Controls.Add(this.lblState);
			this.gbxSummary.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gbxSummary.Name = "gbxSummary";
			this.gbxSummary.TabIndex = 0;
			this.gbxSummary.TabStop = false;
			this.gbxSummary.Text = "Battery and Summary";
			// 
			// lblTimeInQuiescent
			// 
			this.lblTimeInQuiescent.Location = new System.Drawing.Point(12, 24);
			this.lblTimeInQuiescent.Name = "lblTimeInQuiescent";
			this.lblTimeInQuiescent.Size = new System.Drawing.Size(184, 20);
			this.lblTimeInQuiescent.TabIndex = 0;
			this.lblTimeInQuiescent.Text = "Standby time (hours)";
			// 
			// txtTimeInQuiescent
			// 
			this.txtTimeInQuiescent.Location = new System.Drawing.Point(200, 22);
			this.txtTimeInQuiescent.Name = "txtTimeInQuiescent";
			this.txtTimeInQuiescent.Size = new System.Drawing.Size(60, 20);
			this.txtTimeInQuiescent.TabIndex = 1;
			this.txtTimeInQuiescent.TextChanged += new System.EventHandler(this.txtTimeInQuiescent_TextChanged);
			// 
			// lblTimeInAlarm
			// 
			this.lblTimeInAlarm.Location = new System.Drawing.Point(12, 50);
			this.lblTimeInAlarm.Name = "lblTimeInAlarm";
			this.lblTimeInAlarm.Size = new System.Drawing.Size(184, 20);
			this.lblTimeInAlarm.TabIndex = 2;
			this.lblTimeInAlarm.Text = "Alarm time (minutes)";
			// 
			// txtTimeInAlarm
			// 
			this.txtTimeInAlarm.Location = new System.Drawing.Point(200, 48);
			this.txtTimeInAlarm.Name = "txtTimeInAlarm";
			this.txtTimeInAlarm.Size = new System.Drawing.Size(60, 20);
			this.txtTimeInAlarm.TabIndex = 3;
			this.txtTimeInAlarm.TextChanged += new System.EventHandler(this.txtTimeInAlarm_TextChanged);
			// 
			// chkExtPsu
			// 
			this.chkExtPsu.Location = new System.Drawing.Point(12, 74);
			this.chkExtPsu.Name = "chkExtPsu";
			this.chkExtPsu.Size = new System.Drawing.Size(250, 22);
			this.chkExtPsu.TabIndex = 4;
			this.chkExtPsu.Text = "External PSU fitted";
			this.chkExtPsu.CheckedChanged += new System.EventHandler(this.chkExtPsu_CheckedChanged);
			// 
			// lblIbq
			// 
			this.lblIbq.Location = new System.Drawing.Point(12, 104);
			this.lblIbq.Name = "lblIbq";
			this.lblIbq.Size = new System.Drawing.Size(284, 18);
			this.lblIbq.TabIndex = 5;
			// 
			// lblIba
			// 
			this.lblIba.Location = new System.Drawing.Point(12, 126);
			this.lblIba.Name = "lblIba";
			this.lblIba.Size = new System.Drawing.Size(284, 18);
			this.lblIba.TabIndex = 6;
			// 
			// lblPsuLoad
			// 
			this.lblPsuLoad.Location = new System.Drawing.Point(12, 148);
			this.lblPsuLoad.Name = "lblPsuLoad";
			this.lblPsuLoad.Size = new System.Drawing.Size(284, 18);
			this.lblPsuLoad.TabIndex = 7;
			// 
			// lblBoosterLoad
			// 
			this.lblBoosterLoad.Location = new System.Drawing.Point(12, 170);
			this.lblBoosterLoad.Name = "lblBoosterLoad";
			this.lblBoosterLoad.Size = new System.Drawing.Size(284, 18);
			this.lblBoosterLoad.TabIndex = 8;
			// 
			// lblBatteryCapacity
			// 
			this.lblBatteryCapacity.Location = new System.Drawing.Point(12, 192);
			this.lblBatteryCapacity.Name = "lblBatteryCapacity";
			this.lblBatteryCapacity.Size = new System.Drawing.Size(284, 36);
			this.lblBatteryCapacity.TabIndex = 9;
			// 
			// lblState
			// 
			this.lblState.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblState.Location = new System.Drawing.Point(12, 236);
			this.lblState.Name = "lblState";
			this.lblState.Size = new System.Drawing.Size(284, 22);
			this.lblState.TabIndex = 10;
			// 
			// TctlSummary
			// 
			this.Controls.Add(this.gbxSummary);
			this.Name = "TctlSummary";
			this.Size = new System.Drawing.Size(308, 332);
			this.gbxSummary.ResumeLayout(false);
			this.gbxSummary.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Raw text of the box, which can differ from global.facp when it does not parse as a byte.
		/// </summary>
		public string TimeInQuiescent
		{
			get { return txtTimeInQuiescent.Text; }
		}

		public string TimeInAlarm
		{
			get { return txtTimeInAlarm.Text; }
		}

		/// <summary>
		/// Any state other than pass or warning reads as Fail.
		/// </summary>
		public static string StateText(TCondition state)
		{
			switch (state)
			{
				case TCondition.pass: return ML.Tr("Pass");
				case TCondition.warning: return ML.Tr("Warning");
				default: return ML.Tr("Fail");
			}
		}

		/// <summary>
		/// Shows the times and the external PSU of global.facp, then its results.
		/// </summary>
		public void ShowCalculation()
		{
			// The assignments below fire the TextChanged and CheckedChanged handlers, and the flag
			// keeps those handlers from writing the values back or marking the calculation as
			// changed.
			global.ui_being_updated = true;
			txtTimeInQuiescent.Text = global.facp.BatteryQTimeInHours.ToString();
			txtTimeInAlarm.Text = global.facp.BatteryATimeInMinutes.ToString();
			// The box is only visible for type_DXc panels, but it is still checked from
			// global.IsExtPsuFitted for every panel.
			chkExtPsu.Visible = global.facp.Type == TPanelType.type_DXc;
			chkExtPsu.Checked = global.IsExtPsuFitted;
			global.ui_being_updated = false;
			// Runs after the flag is cleared, so the labels match the values just shown.
			RefreshResults();
		}

		public void RefreshResults()
		{
			TPanel facp = global.facp;
			// Currents show two decimals and percentages one, so 12.5 mA reads "12.50".
			lblIbq.Text = ML.Tr("Quiescent current") + ": " + facp.Ibq.ToString("F2") + " " + ML.Tr("mA");
			lblIba.Text = ML.Tr("Alarm current") + ": " + facp.Iba.ToString("F2") + " " + ML.Tr("mA");
			lblPsuLoad.Text = ML.Tr("Power Supply") + ": " + facp.MaxI.ToString("F2") + " " + ML.Tr("mA") + " (" + facp.MaxIPercent.ToString("F1") + "%)";
			lblBoosterLoad.Text = ML.Tr("Loop Supply Booster") + ": " + facp.Loop.IMax.ToString("F2") + " " + ML.Tr("mA") + " (" + facp.LpBoostMaxIPercentage.ToString("F1") + "%)";
			// The newline puts the two capacities on separate lines of the label, which is two
			// rows high.
			lblBatteryCapacity.Text = ML.Tr("Minimum battery capacity") + ": " + facp.MinimumBatteryCapacity() + " " + ML.Tr("Ah") + "\n" + ML.Tr("Maximum battery capacity") + ": " + facp.MaxBatteryCapacity + " " + ML.Tr("Ah");
			lblState.Text = ML.Tr("Overall System Design: ") + StateText(facp.State);
			// Only pass is green, so a warning shows in red like a fail.
			lblState.ForeColor = facp.State == TCondition.pass ? Color.DarkGreen : Color.Red;
		}

		private void Changed()
		{
			RefreshResults();
			// true marks the calculation as changed in the caption.
			global.UpdateCaption(true);
		}

		private void txtTimeInQuiescent_TextChanged(object sender, System.EventArgs e)
		{
			byte hours;
			// A value that is not a byte is ignored, so the previous time stays.
			if (!global.ui_being_updated && byte.TryParse(txtTimeInQuiescent.Text, out hours))
			{
				global.facp.BatteryQTimeInHours = hours;
				Changed();
			}
		}

		private void txtTimeInAlarm_TextChanged(object sender, System.EventArgs e)
		{
			byte minutes;
			if (!global.ui_being_updated && byte.TryParse(txtTimeInAlarm.Text, out minutes))
			{
				// For example, "30" sets 30 minutes, while "256", "-1" or an empty box leaves the
				// previous time.
				global.facp.BatteryATimeInMinutes = minutes;
				Changed();
			}
		}

		private void chkExtPsu_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!global.ui_being_updated)
			{
				// The flag is kept on global and not on global.facp.
				global.IsExtPsuFitted = chkExtPsu.Checked;
				Changed();
			}
		}
	}
}
