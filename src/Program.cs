/*
 * Sets up visual styles, the version and the in-memory database, then runs the main window.
 */
namespace talverio
{
	using System;
	using System.Windows.Forms;

	public static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			global.GetApplicationVersion();
			// The database is built before the main window, whose constructor binds a list to
			// db.tblCable.
			db.CreateInMemoryDatabase();
			Application.Run(new ui.TfrmMain());
		}
	}
}
