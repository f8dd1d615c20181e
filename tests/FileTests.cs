/*
 * Tests that a calculation survives a round trip through its XML file, that hand-written or
 * damaged files are read, skipped or rejected as expected, and that the window title, printing and
 * translations behave. Each test builds its state through TestData and the shared global panel, so
 * the panel under test is whatever global.facp holds after the last NewCalculation or Import call.
 * TempFile and ZxFile write throwaway files to the temp folder. InCulture runs an import under
 * another thread culture and always restores the previous one, even when the import throws.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using talverio;
using talverio.io;
using talverio.logic;
using talverio.ui;
using Xunit;

namespace talverio.Tests
{
	public class FileTests
	{
		/// <summary>
		/// Returns a fresh, unique path in the temp folder. With null text no file is created, so
		/// the path can serve as a save target that does not exist yet.
		/// </summary>
		static string TempFile(string text)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".talverio");
			if (text != null)
				File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Swaps the thread culture only for the duration of the call. The finally block puts the
		/// old culture back, so a failing import cannot leave later tests parsing numbers with a
		/// decimal comma.
		/// </summary>
		static bool InCulture(string name, Func<bool> import)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
			try
			{
				return import();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void SavedCalculationOpensWithTheSameValues()
		{
			TfrmMain frm = TestData.Main;
			TestData.NewCalculation("PNL-DX4", "CARD-A-DX", global.TOperatingMode.expert_mode);
			TPanel facp = global.facp;
			db.AddDevice(1, db.FindDeviceInfo("DXDBRef", "16386"), 12);
			db.AddDevice(3, db.FindDeviceInfo("DXDBRef", "49153"), 4);
			facp.Loop[3].RelayIsolator.Quantity = 2;
			facp.Loop[3].Kse = 0.625F;
			facp.Loop[3].LoopSplitter.Quantity = 1;
			facp.Loop[3].RemoteLED.Quantity = 3;
			facp.Loop[3].RemoteLED.Current = 1.5F;
			facp.Loop[2].Fitted = false;
			facp.Loop[2].Cable.CrossSectionalArea = 2.5F;
			facp.Onboard.UpdateDeviceQuantity(1002, 3);
			facp.Aux.UpdateDeviceIqCurrent(1003, 2.5F);
			facp.Aux.UpdateDeviceIaCurrent(1003, 12.5F);
			facp.Aux.Fitted = false;
			TestData.Main.Controls.Find("txtTimeInQuiescent", true)[0].Text = "48";
			// The battery currents are taken before saving and compared to three decimal places
			// after the reload, so the import must rebuild the same totals from the saved values.
			float ibq = facp.Ibq, iba = facp.Iba;

			string path = TempFile(null);
			Export.XMLFile(frm, path);
			// Switching to a different panel before importing means the asserted values cannot be
			// left over from the saved calculation.
			TestData.NewCalculation("PNL-ZX2", "CARD-A-ZX", global.TOperatingMode.expert_mode);
			// The file opens the same under a culture with a decimal comma.
			Assert.True(InCulture("fr-FR", () => Import.XMLFile(frm, path)));

			facp = global.facp;
			Assert.Equal("DR-400 4 Loop", facp.Name);
			// Opening a file also makes it the current file name.
			Assert.Equal(path, global.filename);
			Assert.Equal(12, facp.Loop[1].GetDevice(16386).Quantity);
			Assert.Equal(4, facp.Loop[3].GetDevice(49153).Quantity);
			Assert.Equal(2, facp.Loop[3].RelayIsolator.Quantity);
			Assert.Equal(0.625F, facp.Loop[3].Kse);
			Assert.Equal(1, facp.Loop[3].LoopSplitter.Quantity);
			Assert.Equal(1.5F, facp.Loop[3].RemoteLED.Current);
			Assert.False(facp.Loop[2].Fitted);
			Assert.Equal(2.5F, facp.Loop[2].Cable.CrossSectionalArea);
			Assert.Equal(3, facp.Onboard.GetDevice(1002).Quantity);
			Assert.Equal(12.5F, facp.Aux.GetDevice(1003).Iasingle);
			Assert.False(facp.Aux.Fitted);
			Assert.Equal(48, facp.BatteryQTimeInHours);
			Assert.Equal(ibq, facp.Ibq, 3);
			Assert.Equal(iba, facp.Iba, 3);
		}

		[Fact]
		public void EditMarksTheTitleAndSaveClearsIt()
		{
			TfrmMain frm = TestData.Main;
			// The title goes on the first open form.
			frm.Show();
			TestData.NewCalculation("PNL-DXC1", "CARD-A-DXC", global.TOperatingMode.expert_mode);
			// Changing the quiescent time after a new calculation is enough to mark the title as
			// unsaved.
			frm.Controls.Find("txtTimeInQuiescent", true)[0].Text = "36";
			Assert.EndsWith(" *]", frm.Text);

			// TempFile is given no text, so the file only exists once the menu save has written to
			// this path, which the last assertion checks.
			global.filename = TempFile(null);
			((ToolStripMenuItem)frm.MainMenuStrip.Items["mnuFile"]).DropDownItems["mnuSave"].PerformClick();
			Assert.EndsWith(Path.GetFileName(global.filename) + "]", frm.Text);
			Assert.True(File.Exists(global.filename));
		}

		[Fact]
		public void ZxCtFileNamesItsDevicesByZxReference()
		{
			// A file element without a version leaves the rest of the file to be read.
			string path = TempFile(
				"<talverio><file/><panel><general>" +
				"<settings source=\"ZX-CT\" panel=\"1\" numofloops=\"2\" protocol=\"0\" timeq=\"24\" timea=\"30\"/>" +
				"<loopdata><loop id=\"2\" remoteLED=\"1\"><device dbref=\"16486\" qty=\"7\"/></loop></loopdata>" +
				"</general></panel></talverio>");
			// The ZX-CT source yields a ZX panel, and the device reference is read as a ZX
			// reference.
			Assert.True(Import.XMLFile(TestData.Main, path));
			Assert.Equal(TPanelType.type_ZX, global.facp.Type);
			// ZXDBRef 16486 is the heat detector, whose DXDBRef is 16386.
			Assert.Equal(7, global.facp.Loop[2].GetDevice(16386).Quantity);
			Assert.Equal(1, global.facp.Loop[2].RemoteLED.Quantity);
		}

		[Fact]
		public void LoopBeyondThePanelsLoopsStopsTheImport()
		{
			string path = TempFile(
				"<talverio><file version=\"1.3\"/><panel><general>" +
				"<settings source=\"TALVERIO\" pbpcs=\"PNL-DXC1\" lbpcs=\"CARD-A-DXC\" timeq=\"24\" timea=\"30\" ExtPsuFitted=\"True\"/>" +
				"<loopdata><loop id=\"2\" fitted=\"True\"/></loopdata>" +
				"<aux fitted=\"True\"><adevice dbref=\"1003\" qty=\"1\" iq=\"5\" ia=\"5\"/></aux>" +
				"</general></panel></talverio>");
			// Version 1.3 reads as 1.3 under a culture with a decimal comma too, so ExtPsuFitted
			// is read.
			Assert.False(InCulture("fr-FR", () => Import.XMLFile(TestData.Main, path)));
			// ExtPsuFitted is applied before the out-of-range loop stops the import, so settings
			// read earlier stay in effect after the failure.
			Assert.True(global.IsExtPsuFitted);
			// The aux section comes after the failing loop, so its device keeps a zero quiescent
			// current rather than the file's 5.
			Assert.Equal(0F, global.facp.Aux.GetDevice(1003).Iqsingle);
		}

		/// <summary>
		/// Wraps a body in a version-1 file whose settings describe a two-loop panel. The
		/// application text goes between the file element and the panel, so a caller can add an
		/// Application element or pass an empty string.
		/// </summary>
		static string ZxFile(string application, string body)
		{
			return TempFile("<talverio><file version=\"1\"/>" + application + "<panel><general>" +
				"<settings source=\"TALVERIO\" panel=\"1\" numofloops=\"2\" protocol=\"0\" timeq=\"24\" timea=\"30\"/>" +
				body + "</general></panel></talverio>");
		}

		[Fact]
		public void DamagedValuesAreSkippedOrFailTheImportWithoutThrowing()
		{
			// An application version that is no version, and an onboard device without a dbref,
			// are passed over.
			Assert.True(Import.XMLFile(TestData.Main, ZxFile("<Application version=\"2\"/>",
				"<onboard fitted=\"True\"><odevice qty=\"1\" iq=\"1\" ia=\"1\"/></onboard><aux fitted=\"False\"/>")));
			// The aux section after the skipped device is still read, which shows the import
			// carried on past it.
			Assert.False(global.facp.Aux.Fitted);

			// A remote LED count that is no number fails the import.
			Assert.False(Import.XMLFile(TestData.Main, ZxFile("", "<loopdata><loop id=\"1\" remoteLED=\"many\"/></loopdata>")));

			// What a handler throws leaves the file closed.
			string path = TempFile(
				"<talverio><file version=\"1.3\"/><panel><general>" +
				"<settings source=\"TALVERIO\" pbpcs=\"PNL-DXC1\" lbpcs=\"CARD-A-DXC\" timeq=\"24\" timea=\"30\" ExtPsuFitted=\"yes\"/>" +
				"</general></panel></talverio>");
			// The value yes makes the import throw a FormatException instead of returning false.
			Assert.Throws<FormatException>(() => Import.XMLFile(TestData.Main, path));
			// Opening with FileShare.None fails while any other handle to the file is open, so
			// this checks that the reader was released after the throw.
			File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
		}

		[Fact]
		public void ReportPrintsToAFile()
		{
			TestData.NewCalculation("PNL-DX4", "CARD-H-DX", global.TOperatingMode.expert_mode);
			db.AddDevice(1, db.FindDeviceInfo("DXDBRef", "16401"), 10);
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ps");
			// Printing to a file lets the test read the output without a physical printer.
			TestData.Main.printDialog.PrinterSettings.PrintToFile = true;
			TestData.Main.printDialog.PrinterSettings.PrintFileName = path;

			Report.Print(TestData.Main);

			// The title page and the cable lengths (more than two loops) each end with a page break.
			string postscript = File.ReadAllText(path);
			Assert.StartsWith("%!PS", postscript);
			// The page count is read from the %%Pages comment in the PostScript output.
			int pages = int.Parse(System.Text.RegularExpressions.Regex.Match(postscript, @"%%Pages: (\d+)").Groups[1].Value);
			Assert.True(pages >= 3);
		}

		[Fact]
		public void TextsAreTranslatedForTheCurrentCulture()
		{
			// The database is loaded before the culture changes, whichever test runs first.
			Assert.NotNull(TestData.Main);
			// The culture is restored in finally, together with the translation tables, so later
			// tests see the original texts.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
				// The tables are assigned again after the culture changes, and the lookups below
				// depend on that.
				ML.TranslationTable = db.tblLanguage;
				ML.TranslationDeviceTable = db.tblLanguageDeviceList;
				Assert.Equal("Boucle", ML.Tr("Loop"));
				Assert.Equal("Détecteur de chaleur", ML.Tr(16386, "Heat Detector"));
				// Not in the device table by reference, found by its English name.
				Assert.Equal("Détecteur optique de fumée", ML.Tr(16401, "Optical Smoke Detector"));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				ML.TranslationTable = db.tblLanguage;
				ML.TranslationDeviceTable = db.tblLanguageDeviceList;
			}
		}
	}
}
