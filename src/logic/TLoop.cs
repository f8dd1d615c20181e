/*
 * Models one detection loop: its inherited device list plus isolators, loop splitters, remote LEDs
 * and cable. It derives the loop's quiescent and alarm currents, its load against the loop card's
 * Imax, and the longest cable it can drive. Alarm current depends on how many units of each device
 * count as in alarm, which DetermineDevicesActiveInAlarm works out lazily whenever list_changed is
 * set. The cable-length chain runs Ia, Iapk, Voa, Vda, Rca, Rct, Rc and finally the cable object.
 */
using System;
using System.Collections;

namespace talverio.logic
{
	public class TLoop : TDeviceList
	{
		public class TIsolator
		{
			// CLASS VARIABLES
			private byte qty;
			private float iq;
			private float rline;
			
			// properties
			public byte Quantity {
				get { return qty; }
				set { qty = value; }
			}

			public float Current {
				get { return iq; }
				set { iq = value; }
			}
			
			public float Resistance {
				get { return rline; }
				set { rline = value; }
			}


			public float TotalCurrent {
				get { return iq * qty; }
			}

			public float TotalResistance {
				get { return rline * qty; }
			}



			// constructor
			public TIsolator(byte _qty, float _iq, float _rline)
			{
				qty = _qty;
				iq = _iq;
				rline = _rline;
			}
		}

		public class TLoopSplitter
		{
			// CLASS VARIABLES
			private byte qty;
			private float iq;
		
			// properties
			public byte Quantity {
				get { return qty; }
				set { qty = value; }
			}

			public float Current {
				get { return iq; }
				set { iq = value; }
			}

			public float TotalCurrent {
				get { return qty * iq; }
			}
			

			// constructor
			public TLoopSplitter(byte _qty, float _iq)
			{
				qty = _qty;
				iq = _iq;
			}
		}

		// QUANTATIVE DATA
		private const uint MAX_CABLE_LENGTH = 2000;
		private const int MaxLoopCurrent = 120;

		private	float led_current;
		private	byte max_leds;

		// DERIVED DATA
		private	float kse;

		// CONTROL DATA
		private	byte id;

		
		// =====================================================
		// 
		// class variables.
		// 
		// spec object deals with the card specific performance
		// values.
		//
		public	TLoopCard Spec;

		// cable object deals with the loop cable specific
		// performance values.
		public	TCable Cable;

		// The type of isolator fitted, plus the number of isolators.
		public	TIsolator FETIsolator;

		public	TIsolator RelayIsolator;

		// The number of loop splitters fitted
		public	TLoopSplitter LoopSplitter;


		// =============================================================
		//
		// CLASS DEFINITIONS.
		//
		public class TRemoteLED
		{
			// CLASS VARIABLES
			private byte qty;
			private float iq;
			private bool fitted;

			// properties
			public byte Quantity {
				get { return qty; }
				set { qty = value; }
			}

			public float Current {
				get { return iq; }
				set { iq = value; }
			}

			public float TotalCurrent {
				// Counts are capped at global.max_remote_leds: with a cap of 4, six units of
				// current 2 give 8, not 12.
				get { 
					if(qty > global.max_remote_leds)
						return global.max_remote_leds * iq;
					return qty * iq; 
				}
			}

			public bool Fitted {
				get { return fitted; }
				set { fitted = value; }
			}

			// constructor
			public TRemoteLED(byte _qty, float _iq)
			{
				qty = _qty;
				iq = _iq;
			}
		}


		/// <summary>
		/// Puts devices with internal LEDs first. Within each group a higher per-unit alarm current
		/// comes first, and among LED devices with equal alarm current the one with fewer LEDs
		/// comes first. Remaining ties go to the lower DeviceID, so only entries with the same
		/// DeviceID compare equal.
		/// </summary>
		private class TSortClass : IComparer {
			// Sort Implementation
			int IComparer.Compare(object x, object y) {
				TDevice ix = x as TDevice;
				TDevice iy = y as TDevice;
				
				int iRetVal = 0;
				if(ix.DeviceID != iy.DeviceID)
				{
					// device A has leds and device B doesnt have any leds
					if (ix.HasInternalLEDs && (iy.HasInternalLEDs == false))
						iRetVal = -1;
					else if ((ix.HasInternalLEDs == false) && iy.HasInternalLEDs)
						iRetVal = 1;
					else	{
						// device A has leds and device B has leds
						if(ix.HasInternalLEDs && iy.HasInternalLEDs)	{
							if(ix.Iasingle > iy.Iasingle)
								iRetVal = -1;
							else if(ix.Iasingle < iy.Iasingle)
								iRetVal = 1;
							else
							{
								if(ix.QtyOfInternalLEDs < iy.QtyOfInternalLEDs)
									iRetVal = -1;
								else if(iy.QtyOfInternalLEDs < ix.QtyOfInternalLEDs)
									iRetVal = 1;
							}
						}
						else	{
							// device A and device B has no leds
							if(ix.Iasingle > iy.Iasingle)
								iRetVal = -1;
							else if(ix.Iasingle < iy.Iasingle)
								iRetVal = 1;
						}
					}
					if(iRetVal == 0)
					{
						if(ix.DeviceID < iy.DeviceID)
							iRetVal = -1;
						else
							iRetVal = 1;
					}
				}
				return iRetVal;
			}
		}
		// class variables.
		public	TRemoteLED RemoteLED;


		public TLoop(byte _id, TLoopCard loop_spec, byte max_addr_devices, byte _max_leds, float _led_current) : base(max_addr_devices) 
		{
			id = _id;
			Spec = loop_spec;
			max_leds = _max_leds;
			led_current = _led_current;

			// Kse starts at 0.75, inside the 0.5 to 1.0 range its setter enforces; isolators,
			// splitters and remote LEDs start with zero quantity and current.
			kse = 0.75f;

			// Loop cable defaults to 1.5 mm², 0.0121 ohm per metre at 20C and 0.4% per degree.
			Cable = new TCable(1.5f, 0.0121f, 400 / 1000.0f);
			FETIsolator = new TIsolator(0, 0, 0);
			RelayIsolator = new TIsolator(0, 0, 0);
			LoopSplitter = new TLoopSplitter(0, 0);
			RemoteLED = new TRemoteLED(0, 0);
		}

		public byte Id	{
			get { return id; }
		}

		public float Iqlpdevice	{
			get	{
				float iRetVal = 0;
				foreach(TDevice device in device_list)
				{
					iRetVal += device.Iq;
				}
				return iRetVal;
			}
		}

		public float Iled	{
			get { return led_current; }
			set { led_current = value; }
		}

		/// <summary>
		/// Zero for a loop with no devices, even if isolator currents or an LED current are set.
		/// </summary>
		public float Iq	{
			get {
				    float iRetVal = 0;
				if(TotalDeviceQuantity > 0)
					iRetVal = FETIsolator.TotalCurrent + RelayIsolator.TotalCurrent + Iqlpdevice + Iled;
				return iRetVal;
			}
		}

		/// <summary>
		/// Allots alarm units in sort order against max_leds. Where the limit applies, a unit of an
		/// LED device counts only if its LEDs still fit, and a unit of a device without LEDs takes
		/// one slot while any remain. For example, with max_leds 10, four units of a 3-LED device
		/// give 3 in alarm (totals 3, 6, 9, then 12 is refused), and a following five-unit device
		/// without LEDs gets 1. Non-addressable devices ignore these writes and stay fully in
		/// alarm.
		/// </summary>
		private void DetermineDevicesActiveInAlarm()
		{
			if(list_changed)
			{
				//one of the devices inside the device_list has changed - calculate the DevicesInAlarm
				byte iTotalLeds = 0;
				device_list.Sort(new TSortClass());

				foreach(TDevice device in device_list)
				{
					if(device.QtyOfInternalLEDs > 0)
					{
						device.QuantityInAlarm = 0;
						for (uint i = device.Quantity; i > 0; i--)
						{
							if(device.ApplyMaxLEDLimit)
							{
                                if ((iTotalLeds + device.QtyOfInternalLEDs) <= max_leds)
                                {
                                    iTotalLeds += device.QtyOfInternalLEDs;
                                    device.QuantityInAlarm++;
                                }
							}
							else
							{
								device.QuantityInAlarm++;
							}
						}
					}
					else
					{
						device.QuantityInAlarm = 0;
						for (uint i = device.Quantity; i > 0; i--)
						{
							if(device.ApplyMaxLEDLimit)
							{
								if(iTotalLeds < max_leds) 
								{
									iTotalLeds++;
									device.QuantityInAlarm++;
								}
							}
							else
							{
								device.QuantityInAlarm++;
							}
						}

					}
				}
				// Cleared only after sorting and allocation, so later reads reuse the stored alarm
				// counts until the list changes again.
				list_changed = false;
			}
		}

		/// <summary>
		/// Recomputes alarm counts first so the returned device carries an up-to-date
		/// QuantityInAlarm.
		/// </summary>
		public TDevice GetDevice(uint device_id)
		{
			if(list_changed)
				DetermineDevicesActiveInAlarm();
			return base.GetDevice(device_id);
		}

		/// <summary>
		/// Returns the loop's own list object rather than a copy.
		/// </summary>
		public ArrayList GetDeviceList()
		{
			return device_list;
		}

		public float TotalDeviceCurrentInAlarm {
			get {
				float fRetVal = 0;
				if(TotalDeviceQuantity > 0)
				{
					if(list_changed)
						DetermineDevicesActiveInAlarm();
					foreach(TDevice device in device_list)
					{
						fRetVal += device.Ia;
					}
				}
				return fRetVal;
			}
		}

		public float Ia {
			get {
				float fRetVal = 0;
				if(TotalDeviceQuantity > 0)
				{
					fRetVal += TotalDeviceCurrentInAlarm;
					fRetVal += FETIsolator.TotalCurrent;
					fRetVal += RelayIsolator.TotalCurrent;
					fRetVal += LoopSplitter.TotalCurrent;
					fRetVal += RemoteLED.TotalCurrent;
					fRetVal += Iled;
				}
				return fRetVal;
			}
		}

		public int NumberOfDeviceTypes {
			get {
				return device_list.Count;
			}
		}

		/// <summary>
		/// One-based: i runs from 1 to NumberOfDeviceTypes and maps to device_list[i - 1]; 0 or
		/// anything larger throws.
		/// </summary>
		public TDevice this[int i]
		{
			get {
				if((i > 0) && (i <=(device_list.Count)))
				{
					// before returning the value, get the devices in Alarm
					DetermineDevicesActiveInAlarm();
                    return (TDevice)(device_list[i - 1]);
				}
				else {
					throw new Exception(i + " is an invalid device type index");
				}
			}
		}

		/// <summary>
		/// Gives the alarm load as a percentage of Spec.Imax rounded up to one decimal: Ia 123.4
		/// with Imax 400 gives 308.5, ceiling 309, then 30.9. An unfitted loop reports 0.
		/// </summary>
		public float PercentageOfAvailableIaUsed {
			get {
				float iRetVal = 0;
				if(Fitted)
				{
					iRetVal += (Ia / Spec.Imax) * 1000.0f;
					iRetVal = ((float)Math.Ceiling(iRetVal) / 10.0f);
				}
				return iRetVal;
			}
		}

		/// <summary>
		/// Divides by the card's Kadf; a zero Ia gives zero without dividing.
		/// </summary>
		public float Iapk {
			get {
				float Iaactual = Ia;
				float Iapeak = 0;
				if (Iaactual != 0)
					Iapeak = Iaactual / Spec.Kadf;
				return Iapeak;
			}
		}

		private float Voa {
			get {
				return Spec.Vs - Spec.Vlc - ((Iapk * Spec.Rlc) / 1000.0f);
			}
		}

		private float Vda {
			get {
				return Voa - Spec.Vse;
			}
		}

		public float Kse {
			get { return kse; }
			set {
				// Out-of-range values are clamped rather than rejected: 0.3 becomes 0.5 and 1.2
				// becomes 1.
				if((value >= 0.5) && (value <= 1.0))
					kse = value;
				else {
					if(value < 0.5)
						kse = 0.5f;
					else
						kse = 1;
				}
			}
		}
		/// <summary>
		/// Scales Vda by kse and divides by Iapk / 1000: Vda 10, Iapk 200 and kse 0.75 give 0.75 *
		/// 10 / 0.2 = 37.5. With no alarm current it is 0.
		/// </summary>
		private float Rca {
			get {
				float Iaactual = Iapk;
				float retVal = 0;
				if(Iaactual != 0)
					retVal = kse * (Vda / (Iaactual / 1000.0f));
				return retVal;
			}
		}

		/// <summary>
		/// Doubles Rca and caps the result at 120, so 37.5 gives 75 while 70 gives 120.
		/// </summary>
		public float Rct {
			get {
				float rcax2 = Rca * 2;
				if(rcax2 > 120.0)
					return 120;
				return Rca * 2;
			}
		}

		/// <summary>
		/// Subtracts both isolator groups' total resistance and halves the rest. Continuing the
		/// example, 75 with 5 of isolator resistance gives 35, which MaximumLengthInMeters hands to
		/// the cable.
		/// </summary>
		public float Rc {
			get {
				float rc = Rct - FETIsolator.TotalResistance - RelayIsolator.TotalResistance;
				float retVal = 0;
				if (rc != 0)
					retVal = rc / 2;
				return retVal;
			}
		}

		public ushort MaximumLengthInMeters() {
			return (Cable.MaximumLengthInMetres(Rc));
		}

		public TCondition State {
			get {
				TCondition iRetVal = TCondition.fail;

				// Compares Ia as a fraction of Spec.Imax with the panel thresholds: below
				// WARNING_CONDITION passes, up to and including FAIL_CONDITION warns, and anything
				// above fails.
				float ires= Ia / Spec.Imax;
				if(ires <= TPanel.FAIL_CONDITION)
				{
					if(ires < TPanel.WARNING_CONDITION)
						iRetVal = TCondition.pass;
					else
						iRetVal = TCondition.warning;
				}
				return iRetVal;
			}
		}
	}	
} // namespace talverio.logic
