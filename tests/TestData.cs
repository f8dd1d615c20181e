using System;
using System.IO;
using System.Windows.Forms;
using talverio;
using talverio.ui;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace talverio.Tests
{
	/// <summary>
	/// Starts the program's database and main window once, as Program.Main does, and makes new
	/// calculations the way an import does: one panel and one card filtered, so the wizard needs no
	/// click.
	/// </summary>
	static class TestData
	{
		static TfrmMain main;

		public static TfrmMain Main
		{
			get
			{
				if (main == null)
				{
					Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
					global.GetApplicationVersion();
					db.CreateInMemoryDatabase();
					main = new TfrmMain();
				}
				return main;
			}
		}

		public static void NewCalculation(string panel_bpcs, string card_bpcs, global.TOperatingMode mode)
		{
			TfrmMain frm = Main;
			global.operating_mode = mode;
			global.invokationSrc = null;
			global.IsExtPsuFitted = false;
			db.dvPanel.RowFilter = "[Panel BPCS]='" + panel_bpcs + "'";
			db.SetOemPanelLoopCardList(panel_bpcs);
			db.dvPanelLpCard.RowFilter = "[Card BPCS]='" + card_bpcs + "'";
			Assert.Equal(DialogResult.OK, frm.InitCalculation(true, false, "", mode.ToString()));
		}
	}
}
