/*
 * Checks the database that TestData.Main loads once. It covers row counts, the warning and fail
 * percentages copied into global, and how the ORDER BY and WHERE parts of db's queries shape the
 * tables.
 */
using System.Data;
using talverio;
using talverio.logic;
using Xunit;

namespace talverio.Tests
{
	public class DatabaseTests
	{
		[Fact]
		public void CreateInMemoryDatabaseLoadsTheDataThroughTheStandIn()
		{
			Assert.NotNull(TestData.Main);
			// Clears any panel filter left by an earlier NewCalculation, so all three panels are
			// counted.
			db.dvPanel.RowFilter = "";
			Assert.Equal(3, db.dvPanel.Count);
			Assert.Equal(90F, global.percent_warning);
			Assert.Equal(100F, global.percent_fail);
			// The query's ORDER BY [Panel Type] DESC reached the rows.
			Assert.Equal(3, (int)db.tblPanel.Rows[0]["Panel Type"]);
			Assert.Equal(3, db.tblCable.Rows.Count);
		}

		[Fact]
		public void DeviceListHoldsOnlyTheProtocolsDevicesForThePanelTypeInOrder()
		{
			TestData.NewCalculation("PNL-ZX2", "CARD-A-ZX", global.TOperatingMode.expert_mode);
			// Reloads the device list for apollo, so every row must carry that protocol and be
			// marked for ZX.
			db.LoadProtocolDeviceData(TLpProtocol.apollo, global.TOperatingMode.expert_mode);

			string order = "";
			// Models are joined with ';' so the whole row order is compared as one string.
			foreach (DataRow row in db.tblLpDevice.Rows)
			{
				Assert.Equal((int)TLpProtocol.apollo, (int)row["Protocol"]);
				Assert.True((bool)row["ZXInclude"]);
				order += row["Model"] + ";";
			}
			// Family DESC, then Model; AP-MULTI is not included for ZX panels.
			Assert.Equal("AP-SND;AP-IN;AP-IO;Generic;AP-HEAT;AP-OPT;", order);
		}
	}
}
