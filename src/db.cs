/*
 * Loads reference data from a Jet database file into static DataTables, DataViews and
 * BindingSources that the rest of the application reads and binds to. CreateInMemoryDatabase must
 * run first: it opens the shared connection, fills the fixed tables, sets global constants and
 * translation tables, and creates empty tables that later loaders refill on demand for a chosen
 * protocol, panel or booster. The nested sql class builds the query text, passing string arguments
 * through EscapeQuotes. Loop-device rows move between two filtered views according to their InGrid
 * flag, which AddDevice sets when a device is placed on a loop.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.OleDb;
using talverio.ui;
using talverio.logic;

namespace talverio
{
	public class db
	{
		/// <summary>
		/// Builds SQL text by string concatenation. String arguments are quote-escaped, while
		/// numeric arguments are inserted as text.
		/// </summary>
		public class sql
		{
			public static string GetApplicationConstants()
			{
				return "SELECT * FROM [talverio_constant]";
			}

			public static string GetLanguageText()
			{
				return "SELECT * FROM [talverio_language]";
			}

			public static string GetDeviceListLanguageText()
			{
				return "SELECT * FROM [TALVERIO_Devices]";
			}

			public static string GetDeviceList(int protocol, global.TOperatingMode mode)
			{
				string query;
				// The include column is named from global.facp.TypeName followed by "Include". For
				// example, protocol 2 with TypeName "DX" in basic mode yields "... WHERE
				// Protocol=2 AND DXInclude = TRUE AND PCSpec=0 ORDER BY Family DESC, Model, Type".
				query = "SELECT * FROM [device ID] WHERE Protocol=" + protocol + " AND " + global.facp.TypeName + "Include = TRUE";

				//Device model-specific filtering
				if (mode == global.TOperatingMode.basic_mode)
				{
					// Basic mode leaves out rows whose PCSpec is not 0.
					query = query + " AND PCSpec=0";
				}

				query = query + " ORDER BY Family DESC, Model, Type";

				return query;
			}

			public static string GetPanelCardList(string panel_bpcs)
			{
				return "SELECT * FROM [spec_panel_card] WHERE " +
					   "  [Panel BPCS]='" + EscapeQuotes(panel_bpcs) + "' " +
					   "ORDER BY Name";
			}

			public static string GetLoopBoosterEfficiency(string booster_bpcs, float vss)
			{
				return "SELECT * FROM [spec_booster] WHERE " +
					   "  [Booster BPCS]='" + EscapeQuotes(booster_bpcs) + "' " +
					   "AND [Vs]=" + vss.ToString().Replace(',', '.') +
					   " ORDER BY I";
			}

			public static string GetOEMPanel()
			{
				return "SELECT * FROM [oem panel]" +
					   "ORDER BY [Panel Type] DESC, [Panel Name]";
			}

			public static string GetOemPanelLoopCardList(string panel_bpcs_no)
			{
				return "SELECT *" +
					   "FROM [spec_oem] " +
					   "WHERE [Panel BPCS]='" + EscapeQuotes(panel_bpcs_no) + "' " +
					   "ORDER BY [Name]";
			}

			public static string GetCableList()
			{
				return "SELECT * FROM [spec_cable]";
			}

			public static string GetBatteryNOList()
			{
				return "SELECT * FROM [bat normal]";
			}

			public static string GetBatteryAlarmList()
			{
				return "SELECT * FROM [bat alarm]";
			}

			public static string GetBaseTypeVsClassList()
			{
				return "SELECT * FROM [BaseTypeAndClassRel]";
			}
		}

		/// <summary>
		/// These bracketed names are reused as the DataTable names of the in-memory tables,
		/// matching the tables named in the queries.
		/// </summary>
		public const string TBL_CONST = "[talverio_constant]";
		public const string TBL_UILANGUAGE = "[talverio_language]";
		public const string TBL_DEVICE = "[device ID]";
		public const string TBL_PANEL = "[oem panel]";
		public const string TBL_CABLE = "[spec_cable]";
		public const string TBL_BATNO = "[bat normal]";
		public const string TBL_BATAL = "[bat alarm]";
		public const string TBL_OEMLC = "[spec_oem]";
		public const string TBL_PROTOCOL = "[spec_protocol]";
		public const string TBL_PANEL_CARD = "[spec_panel_card]";
		public const string TBL_LPBOOSTER = "[spec_booster]";
		public const string TBL_BASETYPEVSCLASS = "[BaseTypeAndClassRel]";
		public const string NORVIBEX_TBL_PANEL = "[norvibex oem panel]";
		public const string TBL_UIDEVICELIST = "[TALVERIO_Devices]";

		/// <summary>
		/// The single connection opened by OpenOleConnection and shared by every loader below.
		/// </summary>
		private static OleDbConnection connection;

		private static DataSet dsTALVERIO;
		public static DataTable tblLanguage;
		public static DataTable tblPanel;
		public static DataTable tblLpDevice;
		public static DataTable tblCable;
		public static DataTable tblBatNormal;
		public static DataTable tblBatAlarm;
		public static DataTable tblPanelLpCard;
		public static DataTable tblPanelOptCard;
		public static DataTable tblLpBoosterEfficiency;

		public static DataView dvLpDevicePresent;
		public static DataView dvLpDeviceNotPresent;

		public static BindingSource bsLpDevicePresent;
		public static BindingSource bsLpDeviceNotPresent;

		public static DataView dvPanel;
		public static DataView dvPanelLpCard;
		public static DataTable tblBaseTypeVsClass;
		public static DataView dvBaseTypeVsClass;

		public static DataTable tblLanguageDeviceList;

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
		/// A'B becomes A''B. A null value is returned as null, and concatenating null yields an
		/// empty literal.
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			if (value == null)
			{
				return value;
			}
			return value.Replace("'", "''");
		}

		/// <summary>
		///		Connect to the data source and create all the data structures required
		///		for the application.
		/// </summary>

		public static void CreateInMemoryDatabase()
		{
			//Open the OleDbConnection
			OpenOleConnection();

			OleDbDataAdapter ad;

			// Get ALL the Application Constants
			ad = new OleDbDataAdapter(sql.GetApplicationConstants(), connection);
			// The constants table is only read into globals and is never added to the DataSet.
			DataTable constants_table = new DataTable(TBL_CONST);
			dsTALVERIO = new DataSet();

			ad.Fill(constants_table);
			// The constants are applied before any other table is loaded.
			InitialiseTALVERIOGlobals(constants_table);

			//Get the language text
			ad = new OleDbDataAdapter(sql.GetLanguageText(), connection);

			tblLanguage = new DataTable(TBL_UILANGUAGE);
			dsTALVERIO.Tables.Add(tblLanguage);
			ad.Fill(tblLanguage);

			// ML receives the table only after it has been filled, so translations are available
			// from this point on.
			ML.TranslationTable = tblLanguage;

			//Get the text from the Language Device List excel file
			ad = new OleDbDataAdapter(sql.GetDeviceListLanguageText(), connection);

			tblLanguageDeviceList = new DataTable(TBL_UIDEVICELIST);
			dsTALVERIO.Tables.Add(tblLanguageDeviceList);
			ad.Fill(tblLanguageDeviceList);

			ML.TranslationDeviceTable = tblLanguageDeviceList;
			// Get all OEM panels
			ad = new OleDbDataAdapter(sql.GetOEMPanel(), connection);

			tblPanel = new DataTable(TBL_PANEL);
			dsTALVERIO.Tables.Add(tblPanel);
			ad.Fill(tblPanel);

			dvPanel = new DataView(tblPanel);

			// Get all cable presets
			ad = new OleDbDataAdapter(sql.GetCableList(), connection);

			tblCable = new DataTable(TBL_CABLE);
			dsTALVERIO.Tables.Add(tblCable);
			ad.Fill(tblCable);

			// Get all type nr and class rel
			ad = new OleDbDataAdapter(sql.GetBaseTypeVsClassList(), connection);
			tblBaseTypeVsClass = new DataTable(TBL_BASETYPEVSCLASS);
			dsTALVERIO.Tables.Add(tblBaseTypeVsClass);
			ad.Fill(tblBaseTypeVsClass);
			dvBaseTypeVsClass = new DataView(tblBaseTypeVsClass);

			// Get all battery normal data
			ad = new OleDbDataAdapter(sql.GetBatteryNOList(), connection);

			tblBatNormal = new DataTable(TBL_BATNO);
			dsTALVERIO.Tables.Add(tblBatNormal);
			ad.Fill(tblBatNormal);
			// Sorting the default view orders the battery rows by the "Battery Size" column for
			// any consumer that binds to it.
			tblBatNormal.DefaultView.Sort = "Battery Size";
			// Get all battery alarm data
			ad = new OleDbDataAdapter(sql.GetBatteryAlarmList(), connection);

			tblBatAlarm = new DataTable(TBL_BATAL);
			dsTALVERIO.Tables.Add(tblBatAlarm);
			ad.Fill(tblBatAlarm);

			// Dummy datatable for OEM loop cards
			tblPanelLpCard = new DataTable(TBL_OEMLC);
			dsTALVERIO.Tables.Add(tblPanelLpCard);

			dvPanelLpCard = new DataView(tblPanelLpCard);

			// Dummy datatable for Booster efficiency data
			tblLpBoosterEfficiency = new DataTable(TBL_LPBOOSTER);
			dsTALVERIO.Tables.Add(tblLpBoosterEfficiency);

			// Dummy datatable for optional cards
			tblPanelOptCard = new DataTable(TBL_PANEL_CARD);
			// Qty, Iasum and Iqsum are declared as strings before any fill, so
			// SetPanelOptionalCards can store blank text in them. Query columns with the same
			// names map onto these columns, and the remaining query columns are appended.
			tblPanelOptCard.Columns.Add(new DataColumn("Qty", typeof(string)));
			tblPanelOptCard.Columns.Add(new DataColumn("Iasum", typeof(string)));
			tblPanelOptCard.Columns.Add(new DataColumn("Iqsum", typeof(string)));
			tblPanelOptCard.Columns.Add(new DataColumn("SubDevice", typeof(bool)));
			dsTALVERIO.Tables.Add(tblPanelOptCard);

			// Dummy datatable for loop devices
			tblLpDevice = new DataTable(TBL_DEVICE);
			// Grid-only columns are defined up front. LoadProtocolDeviceData's fill appends the
			// database columns after them.
			tblLpDevice.Columns.Add(new DataColumn("Remove", typeof(bool)));
			tblLpDevice.Columns.Add(new DataColumn("Name", typeof(string)));
			tblLpDevice.Columns.Add(new DataColumn("Qty", typeof(ushort)));
			tblLpDevice.Columns.Add(new DataColumn("QIF", typeof(ushort)));
			tblLpDevice.Columns.Add(new DataColumn("Iasum", typeof(float)));
			tblLpDevice.Columns.Add(new DataColumn("Iqsum", typeof(float)));
			tblLpDevice.Columns.Add(new DataColumn("InGrid", typeof(bool)));

			dvLpDevicePresent = new DataView(tblLpDevice);
			// InGrid starts null on freshly loaded rows. IsNull treats that as FALSE, so every
			// loaded device appears in the not-present view until AddDevice sets InGrid to true.
			dvLpDevicePresent.RowFilter = "IsNull(InGrid, FALSE)=TRUE";
			dvLpDevicePresent.AllowNew = false;

			dvLpDeviceNotPresent = new DataView(tblLpDevice);
			dvLpDeviceNotPresent.RowFilter = "IsNull(InGrid, FALSE)=FALSE";
			dvLpDeviceNotPresent.AllowNew = false;

			// Mono's BindingSource clears the view's RowFilter when it takes the view, so each one
			// is given the view's filter as well.
			bsLpDevicePresent = new BindingSource();
			bsLpDevicePresent.DataSource = dvLpDevicePresent;
			bsLpDevicePresent.Filter = "IsNull(InGrid, FALSE)=TRUE";
			bsLpDeviceNotPresent = new BindingSource();
			bsLpDeviceNotPresent.DataSource = dvLpDeviceNotPresent;
			bsLpDeviceNotPresent.Filter = "IsNull(InGrid, FALSE)=FALSE";

			// The device table is added to the DataSet last, after its views and binding sources
			// have been wired to it.
			dsTALVERIO.Tables.Add(tblLpDevice);
		}

		/// <summary>
		///		Open the database (Plain OLE connection).
		/// </summary>
		private static bool OpenOleConnection()
		{
			bool successful = false;

			// Delete any local database left over from a previous version
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			string folderName = "\\Honeywell\\Loop and Battery Calculator";
			// If the local application data folder is missing, the scan below runs over an empty
			// list.
			string[] strDir = Directory.Exists(folder) ? Directory.GetDirectories(folder, "*", SearchOption.TopDirectoryOnly) : new string[0];
			string[] allfiles = new string[0];

			foreach (string dir in strDir)
			{
				string folderPath = Path.Combine(folder, dir);
				try
				{
					// Searches each top-level subfolder recursively for files matching *.mdb*. If
					// listing a subfolder fails, the error is swallowed.
					allfiles = Directory.GetFiles(folderPath, "*.mdb*", SearchOption.AllDirectories);
				}

				catch (System.Exception)
				{
				}

				if (allfiles.Length >= 1)
				{
					foreach (string someFile in allfiles)
					{
						// Only files whose full path contains folderName are deleted. When a
						// deletion fails, a message box is shown and the scan continues.
						if (someFile.Contains(folderName))
						{
							try
							{
								File.Delete(someFile);
							}
							catch (System.Exception ex)
							{
								string msg = ex.Message + " Cannot Delete the file";
								MessageBox.Show(msg, "Error!");
							}
						}
					}
				}
			}

			try
			{
				// The database is opened from the current working directory, so the process must
				// start in the folder that holds talverio.mdb.
				connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source="
													+ Directory.GetCurrentDirectory() + "\\" + "talverio.mdb;"
													+ "Jet OLEDB:Database Password=DATABASE_PASSWORD");

				// Any failure to build or open the connection is swallowed, and the method then
				// returns false.
				connection.Open();

				successful = true;
			}
			catch
			{
			}

			return successful;
		}

		///<summary>
		/// Method to load device data for the specified protocol
		///</summary>
		public static void LoadProtocolDeviceData(TLpProtocol protocol, global.TOperatingMode mode)
		{
			// Translate
			string strGenericModel = ML.Tr("Generic");

			// Temp local string var
			string type_model;

			OleDbDataAdapter ad =
				new OleDbDataAdapter(sql.GetDeviceList((int)protocol, mode), connection);
			// Load mode suspends notifications and index maintenance while the old rows are
			// cleared and the new protocol's rows are filled.
			tblLpDevice.BeginLoadData();
			tblLpDevice.Rows.Clear();
			ad.Fill(tblLpDevice);
			tblLpDevice.EndLoadData();

			// global.load_device_list is true only while the loop below rewrites Model and Type,
			// and it is reset afterwards.
			global.load_device_list = true;
			foreach (DataRow eachRow in tblLpDevice.Rows)
			{
				eachRow.BeginEdit();

				// Translate
				type_model = (string)eachRow["Model"];

				if (type_model == "Generic")
				{
					eachRow["Model"] = strGenericModel;
				}

				// Type is replaced by its translation, looked up with the row's DXDBRef and the
				// original text. Each row must have non-null Model, Type and DXDBRef values for
				// these casts to succeed.
				eachRow["Type"] = ML.Tr((int)eachRow["DXDBRef"], (string)eachRow["Type"]);
				eachRow.EndEdit();
			}
			global.load_device_list = false;
			// Accepting the changes makes the translated text the rows' original values, so the
			// edits do not show as pending changes.
			tblLpDevice.AcceptChanges();
		}

		public static void LoadBoosterEfficiencyData(string booster_bpcs, float vs)
		{
			OleDbDataAdapter ad =
				new OleDbDataAdapter(sql.GetLoopBoosterEfficiency(booster_bpcs, vs), connection);
			tblLpBoosterEfficiency.BeginLoadData();
			tblLpBoosterEfficiency.Rows.Clear();
			ad.Fill(tblLpBoosterEfficiency);
			tblLpBoosterEfficiency.EndLoadData();
			tblLpBoosterEfficiency.AcceptChanges();
		}

		public static void SetOemPanelLoopCardList(string panel_bpcs_no)
		{
			OleDbDataAdapter ad =
				new OleDbDataAdapter(sql.GetOemPanelLoopCardList(panel_bpcs_no), connection);
			tblPanelLpCard.Clear();
			tblPanelLpCard.BeginLoadData();
			ad.Fill(tblPanelLpCard);
			tblPanelLpCard.EndLoadData();
		}

		public static void SetPanelOptionalCards(string panel_bpcs_no)
		{
			OleDbDataAdapter ad = new OleDbDataAdapter(sql.GetPanelCardList(panel_bpcs_no), connection);
			// New rows are allowed on the default view only while it is being refilled, and this
			// is switched off again at the end.
			tblPanelOptCard.DefaultView.AllowNew = true;
			tblPanelOptCard.Clear();
			tblPanelOptCard.BeginLoadData();
			ad.Fill(tblPanelOptCard);
			tblPanelOptCard.EndLoadData();
			tblPanelOptCard.DefaultView.Sort = "SortID";

			//TRANSLATE!
			foreach (DataRow eachRow in tblPanelOptCard.Rows)
			{
				eachRow.BeginEdit();
				eachRow["Name"] = ML.Tr((string)eachRow["Name"]);
				// Non-operational cards start with Iqsum "0", while operational cards get a blank
				// Iqsum. Type must be a non-null byte for this cast to succeed.
				if ((byte)eachRow["Type"] != (byte)TOptCardType.operational)
				{
					eachRow["Iqsum"] = "0";
				}
				else
				{
					eachRow["Iqsum"] = "";
				}

				eachRow["Iasum"] = "0";

				// Rows flagged ManCurrent get a blank Qty, and all others start at "0".
				if ((bool)eachRow["ManCurrent"])
				{
					eachRow["Qty"] = "";
				}
				else
				{
					eachRow["Qty"] = "0";
				}
				eachRow.EndEdit();
			}

			tblPanelOptCard.DefaultView.AllowNew = false;
		}

		private static void InitialiseTALVERIOGlobals(DataTable the_table)
		{
			// Import system-wide constants from the database table

			foreach (DataRow eachRow in the_table.Rows)
			{
				// Only PERCENT_WARNING and PERCENT_FAIL are read, from the Numeric column, and any
				// other name is ignored. If a name repeats, its last row wins. If a name is
				// absent, its global keeps its earlier value.
				switch ((string)eachRow["Name"])
				{
					case "PERCENT_WARNING":
						global.percent_warning = (int)eachRow["Numeric"];
						break;

					case "PERCENT_FAIL":
						global.percent_fail = (int)eachRow["Numeric"];
						break;
				}
			}
		}


		public static DataRowView
		FindDeviceInfo(string search_col, string dbref)
		{
			DataRowView drv = null;
			DataView tmp = new DataView(tblLpDevice);
			// The filter compares without quotes, so dbref must be numeric text. For example,
			// ("[DXDBRef]", "1234") gives "[DXDBRef]=1234".
			tmp.RowFilter = search_col + "=" + dbref;

			// If DxDBRef is passed then this should only return 1 device.

			if (tmp.Count == 1)
			{
				// A row is returned only on exactly one match. Zero matches or several matches
				// both yield null.
				drv = tmp[0];
			}

			return drv;
		}

		///<summary>
		/// Method to add devices to the loop device list for the designated
		/// loop, clear the required flags and update the presentation grid
		///</summary>
		public static void AddDevice(byte loop_no, DataRowView device, byte qty)
		{
			string model_type;
			// Basic mode labels the device by Type alone, while other modes prefix it with Model.
			// The same rule builds the grid Name below.
			if (global.operating_mode == global.TOperatingMode.basic_mode)
			{
				model_type = (string)device["Type"];
			}
			else
			{
				model_type = (string)device["Model"] + " " + (string)device["Type"];
			}

			// The device is added to the loop indexed by loop_no on global.facp. Its database
			// values are converted from Access numeric types: the int reference becomes uint, and
			// the double currents become float.
			global.facp.Loop[loop_no].AddDevice
				(new TDevice
				(
						(uint)(int)device["DxDBRef"],
						qty,
						(byte)device["ledw"],
						(float)(double)device["Iq"],
						(float)(double)device["Ia"],
						(float)(double)device["Ia"],
						(float)(double)device["Ia"],
						(bool)device["Addressable"],
						(bool)device["fApplyMaxLEDLimit"],
						model_type,
                        false,
                        0,
                        false,
                        false,
                        0
				));

			//Clear required flags etc and update the presentation grid
			device.BeginEdit();
			device["Remove"] = false;
			device["Qty"] = qty;
			// Setting InGrid to true moves this row out of the not-present view and into the
			// present view.
			device["InGrid"] = true;

			// Translate!
			if (global.operating_mode == global.TOperatingMode.basic_mode)
			{
				device["Name"] = (string)device["Type"];
			}
			else
			{
				device["Name"] = (string)device["Model"] + " " + (string)device["Type"];
			}
			device.EndEdit();
		}

		///<summary>
		/// Method to overwrite the Type Description with a new ZX or DX class of device 
		///</summary>
		public static bool GetClass(ref string strClass, uint DxDBRef)
		{
			TPanelType panel_type;
			byte classtype;
			uint atTypeID;
			uint realDxDBRef = DxDBRef;

			panel_type = global.facp.Type;

			//Scrambled DXDBRef has lost the class info
			if (panel_type == TPanelType.type_ZX)
			{
				// On ZX panels, the passed reference is looked up as a DXDBRef and replaced by
				// that row's ZXDBRef. If no single row matches, the passed value is used as is.
				DataRowView drvDev = db.FindDeviceInfo("[DXDBRef]", System.Convert.ToString(DxDBRef));
				if (drvDev != null)
				{
					realDxDBRef = (uint)(int)drvDev["ZXDBRef"];
				}
			}


			// Determine the typeID based on the passed DXDBRef
			atTypeID = (realDxDBRef >> 14) & 0x1F;
			classtype = (byte)atTypeID;

			// This sets the filter on the shared dvBaseTypeVsClass view, and the filter remains in
			// place after the method returns.
			db.dvBaseTypeVsClass.RowFilter = "[Type ID]=" + classtype;

			// A class is returned only when exactly one relation row matches and the panel is ZX,
			// DX or DXc. In every other case strClass is left unchanged and the method returns
			// false.
			if (db.dvBaseTypeVsClass.Count == 1)
			{
				switch (panel_type)
				{
					case TPanelType.type_ZX:
						strClass = (string)db.dvBaseTypeVsClass[0]["Zx Class"];
						return true;


					case TPanelType.type_DX:
					case TPanelType.type_DXc:
						strClass = (string)db.dvBaseTypeVsClass[0]["Dx Class"];
						return true;

				}
			}

			return false;
		}

		//Method to fetch the Panel type from a BPCS in Database
		public static string GetPanelTypeFromDb(string panel_bpcs)
		{
			// Each call re-queries the whole panel list into a new local table instead of reading
			// tblPanel.
			DataTable tblOEMPanel = new DataTable(TBL_PANEL);
			OleDbDataAdapter ad =
				new OleDbDataAdapter(sql.GetOEMPanel(), connection);

			tblOEMPanel.Clear();
			tblOEMPanel.BeginLoadData();
			ad.Fill(tblOEMPanel);
			tblOEMPanel.EndLoadData();

			DataView dvTemp;
			dvTemp = new DataView(tblOEMPanel);
			dvTemp.RowFilter = "[Panel BPCS]='" + EscapeQuotes(panel_bpcs) + "' ";

			if (dvTemp.Count >= 1)
			{
				// The first matching row's Panel Type is returned as text, and an empty string is
				// returned when the BPCS is not found.
				return dvTemp[0].Row["Panel Type"].ToString();
			}
			else
			{
				return "";
			}
		}

		public static void Update()
		{
		}
	}
}
