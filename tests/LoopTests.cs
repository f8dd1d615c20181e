/*
 * Tests device handling and cable length on loop 1 of a two-loop ZX calculation. LoopWithDevices
 * starts a new calculation and adds two kinds of device to that loop through db.AddDevice. Each
 * test then works on the loop through global.facp, much as the window does.
 */
using System.Data;
using System.Windows.Forms;
using talverio;
using talverio.logic;
using Xunit;

namespace talverio.Tests
{
	public class LoopTests
	{
		static TLoop LoopWithDevices()
		{
			TestData.NewCalculation("PNL-ZX2", "CARD-A-ZX", global.TOperatingMode.expert_mode);
			db.AddDevice(1, db.FindDeviceInfo("DXDBRef", "16386"), 25);	// heat detectors, one LED each
			db.AddDevice(1, db.FindDeviceInfo("DXDBRef", "32770"), 5);	// conventional zone monitors
			return global.facp.Loop[1];
		}

		[Fact]
		public void DevicesAreAddedAndRemovedAsTheWindowDoes()
		{
			TLoop loop = LoopWithDevices();
			Assert.Equal(30U, loop.TotalDeviceQuantity);
			Assert.Equal(2, db.dvLpDevicePresent.Count);
			// The card allows 20 LEDs in alarm, so 20 of the 25 detectors count as in alarm.
			Assert.Equal(20, loop.GetDevice(16386).QuantityInAlarm);
			Assert.Equal(5, loop.GetDevice(32770).QuantityInAlarm);
			// The expected alarm current is written as a sum of parts and counts only the 20
			// detectors in alarm, not all 25.
			Assert.Equal(20 * 3.5F + 5 * 0.25F + 5 * 20F + 2F, loop.Ia, 3);

			loop.RemoveDevice(32770);
			Assert.Equal(25U, loop.TotalDeviceQuantity);
			Assert.Null(loop.GetDevice(32770));

			// A cleared list starts its totals again.
			loop.Clear();
			Assert.Equal(0U, loop.TotalDeviceQuantity);
			Assert.Equal(0F, loop.Ia);
		}

		[Fact]
		public void ChosenCableAndDistributionReachTheMaximumLength()
		{
			TLoop loop = LoopWithDevices();
			ushort before = loop.MaximumLengthInMeters();
			// Setting the window's controls changes the loop, as the assertions below check.
			// Distribution index 4 gives a Kse of 0.5.
			TestData.Main.Controls.Find("cbxCable", true)[0].Text = "1.0 mm²";
			((ComboBox)TestData.Main.Controls.Find("cbxDistribution", true)[0]).SelectedIndex = 4;

			Assert.Equal(0.5F, loop.Kse);
			Assert.Equal(0.0181F, loop.Cable.ResistanceAt20C);
			ushort after = loop.MaximumLengthInMeters();
			Assert.True(after < before);
			// The loop's maximum length equals the length that the same cable computes for the
			// loop's Rc.
			Assert.Equal(new TCable(1.0F, 0.0181F, 0.4F).MaximumLengthInMetres(loop.Rc), after);
		}
	}
}
