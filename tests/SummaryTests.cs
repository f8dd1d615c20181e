/*
 * Drives the main window's summary controls as a user would, by setting grid cells, check boxes
 * and text. It then checks that each change reaches global.facp at once: card quantities and
 * currents, battery capacity, and the pass or fail state. Each test starts a fresh calculation,
 * since the window and database are shared across tests.
 */
using System.Windows.Forms;
using talverio;
using talverio.logic;
using Xunit;

namespace talverio.Tests
{
	public class SummaryTests
	{
		static Control Find(string name)
		{
			// Searches nested controls by name and takes the first; a missing name throws because
			// the array is empty.
			return TestData.Main.Controls.Find(name, true)[0];
		}

		static DataGridViewRow CardRow(DataGridView grid, string name)
		{
			// Matches on the name cell's text; null is returned if no row has that name.
			foreach (DataGridViewRow row in grid.Rows)
				if ((string)row.Cells["colCardName"].Value == name)
					return row;
			return null;
		}

		[Fact]
		public void CardQuantitiesAndTypedCurrentsReachThePanelCurrents()
		{
			TestData.NewCalculation("PNL-DXC1", "CARD-A-DXC", global.TOperatingMode.expert_mode);
			// These are the currents before any edit, so each assert below measures only the
			// amounts added.
			float ibq = global.facp.Ibq, iba = global.facp.Iba;
			DataGridView grid = (DataGridView)Find("dgvCards");

			CardRow(grid, "Relay Card").Cells["colCardQty"].Value = "2";
			CardRow(grid, "Sounder Circuits").Cells["colCardIqsum"].Value = "5";
			CardRow(grid, "Sounder Circuits").Cells["colCardIasum"].Value = "250";
			// Two relay cards add 2 × 8 quiescent and 2 × 35 alarm, and the sounder sums add 5 and
			// 250. The totals therefore rise by 21 and 320.
			Assert.Equal(ibq + 2 * 8F + 5F, global.facp.Ibq, 3);
			Assert.Equal(iba + 2 * 35F + 250F, global.facp.Iba, 3);
			// The relay card's alarm sum is written back with two decimals.
			Assert.Equal("70.00", CardRow(grid, "Relay Card").Cells["colCardIasum"].Value);

			// More than MaxQty (4) is refused and the card's quantity is put back.
			CardRow(grid, "Relay Card").Cells["colCardQty"].Value = "9";
			Assert.Equal("2", CardRow(grid, "Relay Card").Cells["colCardQty"].Value);
			Assert.Equal(2, global.facp.Onboard.GetDevice(1002).Quantity);

			// Unfitted onboard cards draw nothing; the relay and sounder cards are onboard.
			((CheckBox)Find("chkOnboardFitted")).Checked = false;
			// The quiescent current returns to the value read before any edit.
			Assert.Equal(ibq, global.facp.Ibq, 3);
		}

		[Fact]
		public void BatteryTimesAndExternalPsuDecideTheBatteryAndState()
		{
			TestData.NewCalculation("PNL-DXC1", "CARD-A-DXC", global.TOperatingMode.expert_mode);
			TPanel facp = global.facp;
			Find("txtTimeInQuiescent").Text = "72";
			Find("txtTimeInAlarm").Text = "60";
			Assert.Equal(72, facp.BatteryQTimeInHours);
			// 1.25 × (quiescent mA / 1000 × 72 + alarm mA / 1000) + 0.05, rounded to one decimal.
			float expected = (float)System.Math.Round(1.25F * (facp.Ibq / 1000F * 72 + facp.Iba / 1000F) + 0.05F, 1);
			Assert.Equal(expected, facp.MinimumBatteryCapacity());
			Assert.True(facp.MinimumBatteryCapacity() > 7);
			// The minimum exceeds the 7 the panel holds alone, so the state is fail.
			Assert.Equal(TCondition.fail, facp.State);

			((CheckBox)Find("chkExtPsu")).Checked = true;
			// The external PSU adds 17, which lifts the maximum above the minimum and turns the
			// state to pass.
			Assert.Equal(7 + 17, facp.MaxBatteryCapacity);
			Assert.Equal(TCondition.pass, facp.State);

			// A time that is not a byte leaves the previous one.
			Find("txtTimeInQuiescent").Text = "abc";
			Assert.Equal(72, facp.BatteryQTimeInHours);
			// The control keeps the typed text while the panel keeps 72 hours.
			Assert.Equal("abc", TestData.Main.ctlSummary.TimeInQuiescent);
		}
	}
}
