/*
 * Checks that starting a calculation through TestData, with one panel and one loop card filtered,
 * builds global.facp from the chosen database rows. It also checks that the operating mode decides
 * which loop devices are listed and how they are named.
 */
using System.Data;
using talverio;
using talverio.logic;
using Xunit;

namespace talverio.Tests
{
	public class CalculationTests
	{
		[Fact]
		public void InitCalculationBuildsThePanelFromTheChosenRows()
		{
			// This is the four-loop DX panel with the CARD-H-DX card in expert mode, and every
			// value asserted below comes from those two rows.
			TestData.NewCalculation("PNL-DX4", "CARD-H-DX", global.TOperatingMode.expert_mode);
			TPanel facp = global.facp;

			Assert.Equal("DR-400 4 Loop", facp.Name);
			Assert.Equal(TPanelType.type_DX, facp.Type);
			Assert.Equal(3000F, facp.ILimit);
			Assert.Equal(4, facp.Loop.Count);
			Assert.Equal(TLpProtocol.hochiki, facp.Loop.Protocol);
			Assert.Equal(1000U, facp.Loop.BoosterILimit);
			// Loop indexing runs from 1 to Count, so Loop[4] is the last of the four loops.
			Assert.Equal(127, facp.Loop[4].MaxDevices);
			Assert.Equal(400F, facp.Loop[4].Spec.Imax);
			// The card's loop splitter, remote LED and isolator values reach every loop.
			Assert.Equal(6F, facp.Loop[4].LoopSplitter.Current);
			Assert.Equal(1.2F, facp.Loop[4].RemoteLED.Current);
			Assert.Equal(0.6F, facp.Loop[4].RelayIsolator.Current);
			Assert.Equal(0.12F, facp.Loop[4].FETIsolator.Resistance);
			// The panel's cards: two onboard, one aux.
			Assert.Equal(2, facp.Onboard.Count);
			Assert.Equal(1, facp.Aux.Count);
			// GetDevice looks the card up by its number; null means the aux list lacks it.
			Assert.NotNull(facp.Aux.GetDevice(1003));
		}

		[Fact]
		public void BasicModeListsOnlyStandardDevicesNamedByType()
		{
			TestData.NewCalculation("PNL-DX4", "CARD-A-DX", global.TOperatingMode.basic_mode);
			// Basic mode keeps only rows with PCSpec 0, which leaves six of them against seven in
			// expert mode.
			Assert.Equal(6, db.tblLpDevice.Rows.Count);
			foreach (DataRow row in db.tblLpDevice.Rows)
				Assert.Equal(0, (int)row["PCSpec"]);
			// The reference is matched as text in the DXDBRef column, and the name is read after
			// AddDevice.
			DataRowView device = db.FindDeviceInfo("DXDBRef", "16386");
			db.AddDevice(1, device, 2);
			Assert.Equal("Heat Detector", device["Name"]);
			Assert.Equal("Heat Detector", global.facp.Loop[1].GetDevice(16386).GetName);

			// A second calculation resets the mode, so the same lookup now yields the name with
			// the model in front.
			TestData.NewCalculation("PNL-DX4", "CARD-A-DX", global.TOperatingMode.expert_mode);
			Assert.Equal(7, db.tblLpDevice.Rows.Count);
			device = db.FindDeviceInfo("DXDBRef", "16386");
			db.AddDevice(1, device, 2);
			Assert.Equal("AP-HEAT Heat Detector", device["Name"]);
		}
	}
}
