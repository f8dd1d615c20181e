/*
 * Serialises the current panel configuration to an indented XML file. XMLFile looks up a panel
 * type code, opens the writer, and emits a talverio root holding a file-format version, the
 * application's assembly version and a panel element. Inside panel/general it writes a settings
 * element from the wizard and summary forms. The three private helpers then append loop, onboard
 * and auxiliary device data in that order, each reading global.facp and leaving the writer at the
 * nesting depth it found. Floating-point attributes use the invariant culture so decimal
 * separators do not depend on the machine's locale.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Xml;
using talverio.ui;

namespace talverio.io
{
	public static class Export
	{
		private const float ZX_CONFIG_FILE_VERSION = 1.0f;
		private const float DX_CONFIG_FILE_VERSION = 1.0f;
		private const float DXC_CONFIG_FILE_VERSION = 1.3f;

		/// <summary>
		/// Writes one loop element for every loop in global.facp.Loop, fitted or not, with
		/// isolator, splitter and remote LED counts as attributes. Each entry gets a device child,
		/// including entries with zero quantity. The caller must already be inside an open element.
		/// </summary>
		private static void WriteXMLFileLoopSettings(XmlTextWriter tw) {
			tw.WriteStartElement("loopdata");
			foreach(talverio.logic.TLoop lp in global.facp.Loop)
			{
				tw.WriteStartElement(@"loop");
				tw.WriteAttributeString(@"id", lp.Id.ToString());
				tw.WriteAttributeString(@"fitted", lp.Fitted.ToString());
				tw.WriteAttributeString(@"risol", lp.RelayIsolator.Quantity.ToString());
				tw.WriteAttributeString(@"fisol", lp.FETIsolator.Quantity.ToString());
				tw.WriteAttributeString(@"cable", lp.Cable.CrossSectionalArea.ToString(CultureInfo.InvariantCulture));
				tw.WriteAttributeString(@"dist", lp.Kse.ToString(CultureInfo.InvariantCulture));
				tw.WriteAttributeString(@"loopsplitter", lp.LoopSplitter.Quantity.ToString());
				tw.WriteAttributeString(@"remoteLED", lp.RemoteLED.Quantity.ToString());
				tw.WriteAttributeString(@"remoteLEDCrt", lp.RemoteLED.Current.ToString(CultureInfo.InvariantCulture));

				foreach(talverio.logic.TDevice device in lp)
				{
					tw.WriteStartElement(@"device");
					tw.WriteAttributeString(@"dbref", device.DeviceID.ToString());
					tw.WriteAttributeString(@"qty", device.Quantity.ToString());
					tw.WriteEndElement();
				}
				tw.WriteEndElement();
			}
			tw.WriteEndElement();
		}

		/// <summary>
		/// Unlike the loop writer, onboard devices are filtered by Used, so an entry with zero
		/// quantity, or with both per-unit currents zero, is left out of the file.
		/// </summary>
		private static void WriteXMLFileOnboardSettings(XmlTextWriter tw) {
			tw.WriteStartElement(@"onboard");
			tw.WriteAttributeString(@"fitted", global.facp.Onboard.Fitted.ToString());
			foreach(talverio.logic.TDevice device in global.facp.Onboard)
			{
				if(device.Used)
				{
					tw.WriteStartElement(@"odevice");
					tw.WriteAttributeString(@"dbref", device.DeviceID.ToString());
					tw.WriteAttributeString(@"qty", device.Quantity.ToString());
					tw.WriteAttributeString(@"iq", device.Iqsingle.ToString(CultureInfo.InvariantCulture));
					tw.WriteAttributeString(@"ia", device.Iasingle.ToString(CultureInfo.InvariantCulture));
					tw.WriteEndElement();
				}
			}
			tw.WriteEndElement();
		}
		
		
		/// <summary>
		/// Mirrors the onboard writer for global.facp.Aux, using adevice children; Used filters
		/// entries the same way.
		/// </summary>
		private static void WriteXMLFileAuxSettings(XmlTextWriter tw) {
			tw.WriteStartElement(@"aux");
			tw.WriteAttributeString(@"fitted", global.facp.Aux.Fitted.ToString());
			foreach(talverio.logic.TDevice device in global.facp.Aux)
			{
				if(device.Used)
				{
					tw.WriteStartElement(@"adevice");
					tw.WriteAttributeString(@"dbref", device.DeviceID.ToString());
					tw.WriteAttributeString(@"qty", device.Quantity.ToString());
					tw.WriteAttributeString(@"iq", device.Iqsingle.ToString(CultureInfo.InvariantCulture));
					tw.WriteAttributeString(@"ia", device.Iasingle.ToString(CultureInfo.InvariantCulture));
					tw.WriteEndElement();
				}
			}
			tw.WriteEndElement();
		}

		public static void XMLFile(TfrmMain sender, string filename) {
			string panel_type;
			// The panel type is looked up before the file is opened, so a failing lookup leaves no
			// file created.
			panel_type = db.GetPanelTypeFromDb(sender.frmWizard.Panel[@"Panel BPCS"].ToString());
          
			XmlTextWriter tw;
			// The writer is created outside the try block, so if the file cannot be opened there
			// is nothing to close.
			tw = new XmlTextWriter(filename, null);
			try
			{
				tw.Formatting = Formatting.Indented;
			
				tw.WriteStartDocument();
				tw.WriteStartElement(@"talverio");
			
				// -> Add file version.
				tw.WriteStartElement(@"file");
				// Codes 1, 2 and 3 select the ZX, DX and DXC format versions; any other code
				// leaves the file element with no version attribute.
				if (panel_type == "1") {
					tw.WriteAttributeString(@"version", ZX_CONFIG_FILE_VERSION.ToString(CultureInfo.InvariantCulture));
				} else if (panel_type == "2") {
					tw.WriteAttributeString(@"version", DX_CONFIG_FILE_VERSION.ToString(CultureInfo.InvariantCulture));
				} else if (panel_type == "3") {
					tw.WriteAttributeString(@"version", DXC_CONFIG_FILE_VERSION.ToString(CultureInfo.InvariantCulture));
				}
				tw.WriteEndElement();

				// -> Add Application Information.
				tw.WriteStartElement(@"Application");
	            tw.WriteAttributeString(@"version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
				tw.WriteEndElement();

				// -> Panel element.
				tw.WriteStartElement(@"panel");
			
				// -> General.
				tw.WriteStartElement(@"general");
			
				// -> Settings.
				tw.WriteStartElement(@"settings");
				tw.WriteAttributeString(@"source", "TALVERIO");
				tw.WriteAttributeString(@"pbpcs", sender.frmWizard.Panel[@"Panel BPCS"].ToString());
				tw.WriteAttributeString(@"lbpcs", sender.frmWizard.LoopCard[@"Card BPCS"].ToString());
				tw.WriteAttributeString(@"timeq", sender.ctlSummary.TimeInQuiescent);
				tw.WriteAttributeString(@"timea", sender.ctlSummary.TimeInAlarm);
				// The external PSU flag is written only for panel type 3, so it is absent from
				// files for other panel types.
				if (panel_type == "3") { // DXC.
					tw.WriteAttributeString(@"ExtPsuFitted", global.IsExtPsuFitted.ToString());
				}
				tw.WriteAttributeString(@"OperatingMode", global.operating_mode.ToString());

				// -> End settings.
				tw.WriteEndElement();
			
				WriteXMLFileLoopSettings(tw);
				WriteXMLFileOnboardSettings(tw);
				WriteXMLFileAuxSettings(tw);
				// These three closes end general, then panel, then talverio, in that order.
				tw.WriteEndElement();

				tw.WriteEndElement();

				// -> Close files.
				tw.WriteEndElement();
				tw.WriteEndDocument();
			
				tw.Flush();
			}
			finally
			{
				// The file is closed whatever the writing throws.
				tw.Close();
			}
		}

	} // Class Export.
} // Namespace talverio.io
