/*
 * Loads a saved panel configuration from an XML file into the shared global and db state. XMLFile
 * reads the file version from the first "file" element. It then walks the later elements in
 * document order and hands each one by name to a reader that returns whether the import may go on;
 * the first false stops the walk. The settings reader checks file and application versions against
 * this build, selects the panel and loop card rows, and starts the calculation through the main
 * form. Loop elements set the loop number that later device elements are added to, so element
 * order in the file matters.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

namespace talverio.io
{
    public static class Import
    {
        /// <summary>
        /// Highest file format version accepted for each panel type, compared in
        /// ReadXMLFileSettings: a higher version is refused, a lower non-zero one needs the user's
        /// confirmation.
        /// </summary>
        private const float ZX_CONFIG_FILE_VERSION = 1.0F;
        private const float DX_CONFIG_FILE_VERSION = 1.0F;
        private const float DXC_CONFIG_FILE_VERSION = 1.3F;

        //// Read the version of the file being opened
        private static float ReadXMLFileVersion(XmlTextReader tr)
        {
            float file_version = 0;

            // Reading stops at the first "file" element. A missing or unparsable version leaves 0,
            // which the compatibility checks treat as "no version".
            while (tr.Read())
            {
                if ((tr.NodeType == XmlNodeType.Element) && (tr.Name == "file"))
                {
                    try
                    {
                        // A missing attribute gives null, so TryParse fails and Single.Parse
                        // throws ArgumentNullException, which the empty catch swallows along with
                        // FormatException.
                        file_version = ParseSingle(tr.GetAttribute("version"));
                    }
                    catch { }
                    break;
                }
            }

            return (file_version);
        }

        /// <summary>
        /// Numbers are written with a point; older files carry the decimal separator of the
        /// culture that saved them. A value that neither reads throws FormatException.
        /// </summary>
        private static float ParseSingle(string value)
        {
            float result;
            // Example: "1.3" reads here directly; "1,3" fails the invariant parse and reads as 1.3
            // only when the current culture uses a comma as its decimal separator.
            if (!Single.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                result = Single.Parse(value, NumberStyles.Float, CultureInfo.CurrentCulture);
            return result;
        }

        /// <summary>
        /// Always returns true, so an Application element never stops the import. An element with
        /// no attributes gives "", and one with attributes but no version gives null; the settings
        /// reader skips both.
        /// </summary>
        private static bool ReadXMLApplicationVersion(XmlTextReader tr, out string application_version)
        {
            if (tr.HasAttributes)
                application_version = tr.GetAttribute("version");
            else
                application_version = "";

            return (true);
        }

        /// <summary>
        /// Returns true only when the panel and loop card views each match a row and
        /// InitCalculation returns OK; any other outcome clears both row filters. source is set
        /// from the attribute and is null when it is absent, which the device reader then treats as
        /// a non ZX-CT source.
        /// </summary>
        private static bool ReadXMLFileSettings(ui.TfrmMain sender, XmlTextReader tr, out string source, float file_version, string app_version, string filename)
        {
            // Both messages are translated through ML.Tr up front and reused by every version
            // check below.
            String invalid_version = ui.ML.Tr("ERROR") + "\n" +
                                     ui.ML.Tr("This file is created by newer software version,") + "\n" +
                                     ui.ML.Tr("Please update software.") + "\n";
            String ver_confirm = ui.ML.Tr("WARNING") + "\n" +
                                     ui.ML.Tr("This file was created in an older version of the TALVERIO/CT") + "\n" +
                                     ui.ML.Tr("& re-saving the file will update the version so it can no longer be opened in the older tool.") + "\n" +
                                     ui.ML.Tr("Do you want to continue?");

            // A pbpcs attribute marks the newer format, where the panel is looked up by its code;
            // without it, the older "panel" attribute gives the type directly.
            String panelbpcs = tr.GetAttribute("pbpcs");
            bool xml_import_ok = false;
            source = tr.GetAttribute("source");

            bool selectedPanelIsHoneywell = false;
            String honeywellSupport = tr.GetAttribute("HoneywellSupport");
            if ( honeywellSupport == "1")
                selectedPanelIsHoneywell = true;
            else
                selectedPanelIsHoneywell = false;

            // Set before any version check, so these values stay in place even when the import is
            // refused below.
            global.invokationSrc = source;
            global.bHoneywellInclude = selectedPanelIsHoneywell;

            String panel_type = "";
            if (panelbpcs != null)
                panel_type = db.GetPanelTypeFromDb(panelbpcs);
            else
                panel_type = tr.GetAttribute("panel");


            // Check file version compitibility, abort or prompt the user depending on the result
            if (panel_type == "1") // ZX
            {
                // The same three-way check repeats for each panel type; a type other than "1", "2"
                // or "3" skips the file version check entirely. For ZX and DX only 1.0 is silent:
                // 0.9 prompts and 1.1 is refused.
                if ((file_version > ZX_CONFIG_FILE_VERSION) && (file_version != 0))
                {
                    MessageBox.Show(invalid_version, ui.ML.Tr("ERROR"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else if ((file_version < ZX_CONFIG_FILE_VERSION) && (file_version != 0))
                {
                    DialogResult result1 = MessageBox.Show(ver_confirm, ui.ML.Tr("Warning"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    if (result1 == DialogResult.No)
                        return false;
                }
            }
            else if (panel_type == "2") // DX
            {
                if ((file_version > DX_CONFIG_FILE_VERSION) && (file_version != 0))
                {
                    MessageBox.Show(invalid_version, ui.ML.Tr("ERROR"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else if ((file_version < DX_CONFIG_FILE_VERSION) && (file_version != 0))
                {
                    DialogResult result1 = MessageBox.Show(ver_confirm, ui.ML.Tr("Warning"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    if (result1 == DialogResult.No)
                        return false;
                }
            }
            else if (panel_type == "3") // DXc
            {
                // For DXc: 1.1 prompts, 1.3 is silent, and 1.4 is refused; a version of 0 passes.
                if ((file_version > DXC_CONFIG_FILE_VERSION) && (file_version != 0))
                {
                    MessageBox.Show(invalid_version, ui.ML.Tr("ERROR"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                else if ((file_version < DXC_CONFIG_FILE_VERSION) && (file_version != 0))
                {
                    DialogResult result1 = MessageBox.Show(ver_confirm, ui.ML.Tr("Warning"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                    if (result1 == DialogResult.No)
                        return false;
                }
            }

            // Check software version compitibility, abort or prompt the user depending on the result

            System.Version executingAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Only these two parts of the running assembly's version take part in the comparison
            // below.
            int softwareMajorVersion = executingAssemblyVersion.Major;
            int softwareMinorVersion = executingAssemblyVersion.Minor;
             
            // Only major and minor are compared, so a file from 2.5.9 opens in 2.5.0 but a file
            // from 2.6 does not. A string that System.Version cannot parse is skipped, as a
            // missing one is.
            System.Version xmlAppVersion;
            if (!String.IsNullOrEmpty(app_version) && System.Version.TryParse(app_version, out xmlAppVersion))
            {
                if (xmlAppVersion.Major > softwareMajorVersion || (xmlAppVersion.Major == softwareMajorVersion && xmlAppVersion.Minor > softwareMinorVersion))
                {
                    MessageBox.Show(invalid_version, ui.ML.Tr("ERROR"),
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            // New-format DXc files from version 1.1 carry ExtPsuFitted as true or false text.
            // Convert.ToBoolean gives false for a missing attribute and throws FormatException for
            // other text, which this method does not catch.
            if (panelbpcs != null && file_version >= 1.1F && panel_type == "3")
            {
                global.IsExtPsuFitted = Convert.ToBoolean(tr.GetAttribute("ExtPsuFitted"));
            }

            // backward compatibility
            if (panelbpcs == null)
            {
                string numofloops = tr.GetAttribute("numofloops");

                if (panel_type == "3")
                {
                    // Old-format files write the flag as "1"; any other value, or none, clears it.
                    String bExtPsuFitted = tr.GetAttribute("ExtPsuFitted");
                    if (bExtPsuFitted == "1")
                        global.IsExtPsuFitted = true;
                    else
                        global.IsExtPsuFitted = false;
                }

                // When either attribute is missing, dvPanel keeps whatever filter it already had.
                if ((panel_type != null) && (numofloops != null))
                {
                    db.dvPanel.RowFilter = "[Panel Type]=" + panel_type + " AND " +
                                           "[Loop Qty]=" + numofloops;
                }
            }
            else // new method!
            {
                // Doubling single quotes keeps the code one string literal in the DataView filter.
                // Example: O'X becomes 'O''X'.
                db.dvPanel.RowFilter = "[Panel BPCS]='" + panelbpcs.Replace("'", "''") + "'";
            }

            // Only the first matching panel row is used below.
            if (db.dvPanel.Count > 0)
            {
                //// Read panel settings

                string loopbpcs = tr.GetAttribute("lbpcs");

                db.SetOemPanelLoopCardList((string)db.dvPanel[0]["Panel BPCS"]);

                // Taken together, the condition filters by OEM 1 unless the source is ZX-CT with
                // Honeywell support.
                if (((global.invokationSrc != "ZX-CT")) ||
                    ((global.invokationSrc == "ZX-CT") && (global.bHoneywellInclude == false)))
                {
                    // Assigning RowFilter replaces the whole expression, so the lbpcs or protocol
                    // filter below takes the place of this one whenever either attribute is
                    // present.
                    db.dvPanelLpCard.RowFilter = "[OEM NO]=" + 1;
                }
                // else use the existing value

                if (loopbpcs == null)
                {
                    // backward compatibility
                    string protocolid = tr.GetAttribute("protocol");

                    if (protocolid != null)
                    {
                        db.dvPanelLpCard.RowFilter = "[Protocol ID]=" + protocolid;
                    }
                }
                else // new method!
                {
                    db.dvPanelLpCard.RowFilter = "[Card BPCS]='" + loopbpcs.Replace("'", "''") + "'";
                }

                if (db.dvPanelLpCard.Count > 0)
                {
                    string ats_OperatingMode = "";
                    // Only files whose source is TALVERIO carry an operating mode. The mode can raise
                    // the session from normal to expert but never lower it.
                    if (source == "TALVERIO")
                    {
                        ats_OperatingMode = tr.GetAttribute("OperatingMode");
                    }

                    // The attribute holds the enum member name, so it is compared against
                    // ToString() of the expert value.
                    if ((ats_OperatingMode == (@global.TOperatingMode.expert_mode).ToString()) &&
                        (@global.operating_mode == (@global.TOperatingMode.basic_mode))
                        )
                    {
                        @global.operating_mode = @global.TOperatingMode.expert_mode;
                    }
                    // The file name and the mode read above are handed on. Only a DialogResult.OK
                    // counts as a successful import.
                    xml_import_ok = (sender.InitCalculation(true,
                                                            false,
                                                            filename,
                                                            ats_OperatingMode
                        ) == DialogResult.OK);
                }
            }

            // Read other settings
            if (xml_import_ok)
            {
                // Battery times are read only after a successful import. If timeq parses and timea
                // does not, the first value stays set and the second is skipped without failing
                // the import.
                string time_q = tr.GetAttribute("timeq");
                string time_a = tr.GetAttribute("timea");
                if ((time_q != null) && (time_a != null))
                {
                    try
                    {
                        global.facp.BatteryQTimeInHours = byte.Parse(time_q);
                        global.facp.BatteryATimeInMinutes = byte.Parse(time_a);
                    }
                    catch { }
                }
            }
            else
            {
                // After a failed import, both views have their filters removed so they show all
                // rows again.
                db.dvPanel.RowFilter = "";
                db.dvPanelLpCard.RowFilter = "";
            }

            return (xml_import_ok);
        }

        private static bool ReadXMLFileDevice(XmlTextReader tr, string source, byte loop_no)
        {
            string xdbref = tr.GetAttribute("dbref");
            string xqty = tr.GetAttribute("qty");

            bool import_ok = false;

            // A device read before any valid loop element has loop 0 and fails the import. A
            // device not found in the database is skipped but still counts as success; a quantity
            // that does not fit a byte fails the import.
            if ((loop_no != 0) && (xdbref != null) && (xqty != null))
            {
                DataRowView odevice;

                // The source chooses the lookup column: ZX-CT files use ZXDBRef, and any other
                // source, including null, uses DXDBRef.
                if (source == "ZX-CT")
                {
                    odevice = db.FindDeviceInfo(xdbref, "ZXDBRef");
                }
                else
                {
                    odevice = db.FindDeviceInfo(xdbref, "DXDBRef");
                }

                import_ok = true;
                if (odevice != null)
                {
                    try
                    {
                        db.AddDevice(loop_no, odevice, byte.Parse(xqty));
                    }
                    catch { import_ok = false; }
                }
            }

            return (import_ok);
        }

        /// <summary>
        /// loop_no is always written, even when the loop is rejected; a non-numeric id gives 0, and
        /// later devices then fail.
        /// </summary>
        private static bool ReadXMLFileLoopSettings(XmlTextReader tr, out byte loop_no)
        {
            bool valid_loop_found = false;
            bool result = Byte.TryParse(tr.GetAttribute("id"), out loop_no);
            // Accepts ids from 1 to Loop.Count; with 4 loops, 4 is accepted and 5 is rejected. A
            // rejected id returns false, which stops the whole import.
            if (result && (loop_no > 0) && (loop_no <= @global.facp.Loop.Count))
            {
                string loop_fitted = tr.GetAttribute("fitted");
                string relai_qty = tr.GetAttribute("risol");
                string feti_qty = tr.GetAttribute("fisol");
                string cable_area = tr.GetAttribute("cable");
                string loop_dist = tr.GetAttribute("dist");
                string loop_split = tr.GetAttribute("loopsplitter");
                string remote_led_qty = tr.GetAttribute("remoteLED");
                string remote_led_curr = tr.GetAttribute("remoteLEDCrt");

                // The full form needs all eight attributes. bool.Parse accepts only true or false
                // text, so "1" throws. When a value fails, the loop properties set before it keep
                // their new values.
                if ((loop_fitted != null) && (relai_qty != null) && (feti_qty != null) &&
                    (cable_area != null) && (loop_dist != null) && (loop_split != null) &&
                    (remote_led_qty != null) && (remote_led_curr != null))
                {
                    try
                    {
                        @global.facp.Loop[loop_no].Fitted = bool.Parse(loop_fitted);
                        @global.facp.Loop[loop_no].RelayIsolator.Quantity = byte.Parse(relai_qty);
                        @global.facp.Loop[loop_no].FETIsolator.Quantity = byte.Parse(feti_qty);
                        @global.facp.Loop[loop_no].Cable.CrossSectionalArea = ParseSingle(cable_area);
                        @global.facp.Loop[loop_no].Kse = ParseSingle(loop_dist);
                        @global.facp.Loop[loop_no].LoopSplitter.Quantity = byte.Parse(loop_split);
                        @global.facp.Loop[loop_no].RemoteLED.Quantity = byte.Parse(remote_led_qty);
                        @global.facp.Loop[loop_no].RemoteLED.Current = ParseSingle(remote_led_curr);

                        valid_loop_found = true;
                    }
                    catch { }
                }
                else if ((loop_fitted == null) && (remote_led_qty != null))
                {
                    // A value that does not parse rejects the loop, as above.
                    try
                    {
                        @global.facp.Loop[loop_no].RemoteLED.Quantity = byte.Parse(remote_led_qty);

                        valid_loop_found = true;
                    }
                    catch { }
                }
                else
                {
                    // Any other mix of attributes, such as a loop element with only an id, is
                    // accepted without changing the loop.
                    valid_loop_found = true;
                }
            }

            return (valid_loop_found);
        }

        /// <summary>
        /// Returns true when fitted is absent, leaving the unit unchanged.
        /// </summary>
        private static bool ReadXMLFileOtherSettings(XmlTextReader tr)
        {
            string unit_fitted = tr.GetAttribute("fitted");
            bool import_ok = true;

            if (unit_fitted != null)
            {
                // bool.Parse accepts only true or false text, so "1" is rewritten first; any other
                // unparsable value makes the import stop.
                if (unit_fitted == "1")
                    unit_fitted = "True";

                try
                {
                    // The element name chooses the unit: aux updates Aux, and every other name
                    // reaching here updates Onboard.
                    if (tr.Name == "aux")
                        @global.facp.Aux.Fitted = bool.Parse(unit_fitted);
                    else
                        @global.facp.Onboard.Fitted = bool.Parse(unit_fitted);
                }
                catch { import_ok = false; }
            }

            return (import_ok);
        }

        private static bool ReadXMLFileOtherDeviceSettings(XmlTextReader tr)
        {
            string unit_dbref = tr.GetAttribute("dbref");
            string unit_qty = tr.GetAttribute("qty");
            string unit_iq = tr.GetAttribute("iq");
            string unit_ia = tr.GetAttribute("ia");
            bool import_ok = true;

            // This lookup and the quantity check run before the null check below; a missing or
            // non-numeric dbref or qty finds no device here. SYSIO devices are turned on when any
            // on-board device with a sub-address has a quantity of at least 1, whether the
            // element is odevice or adevice.
            UInt32 onboard_dbref;
            Int32 onboard_qty;
            logic.TDevice odevice = UInt32.TryParse(unit_dbref, out onboard_dbref) ? @global.facp.Onboard.GetDevice(onboard_dbref) : null;
            if ((odevice!=null) && (odevice.HasSubAddress) && Int32.TryParse(unit_qty, out onboard_qty) && onboard_qty >= 1)
            {
                @global.enable_SYSIO_devices = true;
            }

            // All four attributes must be present; otherwise the element is ignored and the import
            // goes on.
            if ((unit_dbref != null) && (unit_qty != null) && (unit_iq != null) && (unit_ia != null))
            {
                try
                {
                    UInt32 device_dbref = UInt32.Parse(unit_dbref);
                    if (tr.Name == "adevice")
                    {
                        odevice = @global.facp.Aux.GetDevice(device_dbref);
                        // SysIOSnd2AsAux is overwritten by each adevice element, so the last one
                        // in the file decides it.
                        if (odevice.IsQtyConfig)
                        {
                        @global.SysIOSnd2AsAux = true;
                        }
                        else
                        {
                            @global.SysIOSnd2AsAux = false;
                        }
                        // Quantities here are parsed as UInt16, up to 65535, unlike the byte
                        // quantities of loop devices. A failed parse leaves the updates made
                        // before it in place.
                        @global.facp.Aux.UpdateDeviceQuantity(device_dbref, UInt16.Parse(unit_qty));
                        @global.facp.Aux.UpdateDeviceIqCurrent(device_dbref, ParseSingle(unit_iq));
                        @global.facp.Aux.UpdateDeviceIaCurrent(device_dbref, ParseSingle(unit_ia));
                    }
                    else
                    {
                        @global.facp.Onboard.UpdateDeviceQuantity(device_dbref, UInt16.Parse(unit_qty));
                        @global.facp.Onboard.UpdateDeviceIqCurrent(device_dbref, ParseSingle(unit_iq));
                        @global.facp.Onboard.UpdateDeviceIaCurrent(device_dbref, ParseSingle(unit_ia));
                    }
                }
                catch { import_ok = false; }
            }

            return (import_ok);
        }

        /// <summary>
        /// Returns false as soon as any element reader returns false, and true otherwise, including
        /// for a file with nothing after its file element. Exceptions from the readers propagate
        /// after the file is closed.
        /// </summary>
        public static bool XMLFile(ui.TfrmMain sender, string filename)
        {
            // A byte order mark in the file decides the encoding; without one, the platform
            // default encoding is used.
            StreamReader xmlFile = new StreamReader(filename, System.Text.Encoding.Default, true);
            XmlTextReader tr = new XmlTextReader(xmlFile);
            // With no resolver, external DTD and entity references are not fetched.
            tr.XmlResolver = null;
            // Reset so that only this file's odevice and adevice elements decide both flags, not a
            // previous import.
            @global.enable_SYSIO_devices = false;
            @global.SysIOSnd2AsAux = false;
            string ats_app_version = "";

            bool openEventStatus = true;

            // The file is closed whatever a handler throws.
            try
            {
                // This pass consumes the reader up to the "file" element, so the main loop only
                // sees elements that come after it. In a file without a file element, the loop
                // reads nothing.
                float file_version = ReadXMLFileVersion(tr);

                // Stays TALVERIO unless a settings element sets it, so devices read before settings
                // use DX references.
                string source = "TALVERIO";
                // Stays 0 until a loop element is read, which is what makes early device elements
                // fail.
                byte current_loop_no = 0;

                // Element names not in the switch are skipped. Read visits nested nodes too, so
                // loops and devices are found at any depth.
                while (openEventStatus && tr.Read())
                {
                    if (tr.NodeType == XmlNodeType.Element)
                    {
                        switch (tr.Name)
                        {
                            case "Application":
                                // An Application element only takes part in the version check if
                                // it comes before the settings element, because settings receives
                                // the value read so far.
                                openEventStatus = ReadXMLApplicationVersion(tr, out ats_app_version);
                                break;

                            case "settings":
                                openEventStatus = ReadXMLFileSettings(sender, tr, out source, file_version, ats_app_version, filename);
                                break;

                            case "loop":
                                openEventStatus = ReadXMLFileLoopSettings(tr, out current_loop_no);
                                break;

                            case "device":
                                openEventStatus = ReadXMLFileDevice(tr, source, current_loop_no);
                                break;

                            case "onboard":
                            case "aux":
                                openEventStatus = ReadXMLFileOtherSettings(tr);
                                break;

                            case "odevice":
                            case "adevice":
                                openEventStatus = ReadXMLFileOtherDeviceSettings(tr);
                                break;
                        }
                    }
                }
            }
            finally
            {
                tr.Close();
            }
            return openEventStatus;    
        }
    }

}
