/*
 * Holds one device type's per-unit quiescent and alarm currents and LED data, and derives total
 * currents from how many units are fitted and how many count as in alarm. Non-addressable devices
 * always count every unit in alarm. Addressable ones start with none in alarm and have their alarm
 * count set from outside, clamped to the quantity.
 */
using System;

namespace talverio.logic
{
	public class TDevice
	{
		// quantitative data
		private uint device_id;
		private ushort qty;
		private ushort qty_in_alarm;
		private float iqsingle;
		private float iasingle;
		private float ilimit;
		private float fMaxRange;
		private byte int_leds;

		private string strName;
		private bool addressable;
		private bool fApplyMaxLEDLimit;
		private bool hasSubDevices;
		private float parent_id;
		private bool useAsAux;
		private bool qtyConfig;
		private float ilimitMin;

		public TDevice(uint _device_id, byte _qty, byte _int_leds, float _iqsingle, float _iasingle,
						float _ilimit, float _fMaxRange,	bool _addressable, bool _fApplyMaxLEDLimit, string strDescription,
						bool _hasSubDevices, float _parent_id, bool _UseAsAux, bool _QtyConfig, float _ilimitMin)
		{
			// save the id, qty and max qty.
			device_id = _device_id;
			qty = _qty;
			
			iqsingle = _iqsingle;
			iasingle = _iasingle;
			int_leds = _int_leds;
			addressable = _addressable;
			ilimit = _ilimit;
			fMaxRange = _fMaxRange;

			fApplyMaxLEDLimit = _fApplyMaxLEDLimit;

			strName = strDescription;
			hasSubDevices = _hasSubDevices;
			parent_id = _parent_id;

			useAsAux = _UseAsAux;

			ilimitMin = _ilimitMin;

            qtyConfig = _QtyConfig;


			if(addressable)
				qty_in_alarm = 0;
			else
				qty_in_alarm = qty;
		}


		public uint DeviceID	{
			get { return device_id;	}
		}

		public bool HasSubAddress	{
			get { return hasSubDevices;	}
		}

		public float ParentID	{
			get { return parent_id;	}
		}
		
		public string GetName {
			get { return strName; }
		}

		public ushort Quantity	{
			get { return qty; }
			// Keeps a non-addressable device's alarm count equal to its quantity; an addressable
			// device keeps its previous alarm count.
			set
			{
				qty = value;
				if(!addressable)
					qty_in_alarm = qty;
			}
		}

		public bool UseAsAux	{
			get { return useAsAux; }
		}

        public bool IsQtyConfig
        {
            get { return qtyConfig; }
        }
		public float ILimitMin
		{
			get { return ilimitMin; }
		}

		public ushort QuantityInAlarm {
			get { return qty_in_alarm; }
			set {
				// Ignored for non-addressable devices; for addressable ones the value is clamped,
				// so setting 7 with a quantity of 5 stores 5.
				if(addressable)
					qty_in_alarm = (ushort)Math.Min(value, qty);
				}
		}

		public float Iq {
			get { return (iqsingle * qty); }
		}

		/// <summary>
		/// Units in alarm draw the alarm current and the rest draw quiescent current: with 10
		/// units, 4 in alarm, Iasingle 5 and Iqsingle 0.3, this gives 5*4 + 0.3*6 = 21.8.
		/// </summary>
		public float Ia	{
			get { return (iasingle * qty_in_alarm) + (iqsingle * (qty - qty_in_alarm ));}
		}

		public float Iqsingle {
			get { return iqsingle; }
			set { iqsingle = value; }
		}

		public float Iasingle {
			get { return iasingle; }
			set { iasingle = value; }
		}

		public byte QtyOfInternalLEDs	{
			get { return int_leds; }
		}

		public bool ApplyMaxLEDLimit {
			get { return fApplyMaxLEDLimit; }
		}

		public float ILimit	{
			get { return ilimit; }
			set { ilimit = value; }
		}

		public float IMaxRange	{
			get { return fMaxRange; }
			set { fMaxRange = value; }
		} 

		public bool HasInternalLEDs	{
			get { return (int_leds > 0); }
		}

		public bool Addressable	{
			get { return addressable; }
		}

		/// <summary>
		/// False when the quantity is zero or both per-unit currents are zero.
		/// </summary>
		public bool Used {
			get	{
				return !((qty == 0) || ((iqsingle == 0) && (iasingle == 0)));
			}
		}
	}
} // namespace talverio.logic
