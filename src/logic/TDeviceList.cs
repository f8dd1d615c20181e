/*
 * Keeps an ordered list of TDevice entries keyed by DeviceID, with cached totals for quantity,
 * addressable quantity and a sensor/module split. AddDevice, UpdateDeviceQuantity and RemoveDevice
 * each adjust these totals as they change the list, so a device's Quantity must only change
 * through UpdateDeviceQuantity for the counts to stay in step. The Iq and Ia sums, by contrast,
 * are recomputed from the devices on every read. Devices are reached through a 1-based byte
 * indexer, and foreach over the list uses the nested enumerator, which walks that indexer.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace talverio.logic
{
	/// <summary>
	/// Summary description for TDeviceList.
	/// </summary>
	public class TDeviceList
	{
		/// <summary>
		/// Holds TDevice objects in insertion order; element 0 is device number 1 for the indexer.
		/// </summary>
		protected ArrayList device_list;
		/// <summary>
		/// Set true by each successful add, quantity update, current update or remove.
		/// </summary>
		protected bool list_changed;
		/// <summary>
		/// Only stored here and returned by MaxDevices.
		/// </summary>
		private byte max_devices;
		/// <summary>
		/// The sensor and module totals split the quantity: LED-limited devices go by their
		/// looked-up class, and devices without the LED limit always count as modules.
		/// </summary>
		private uint uiTotal_NumSensors;
		private uint uiTotal_NumModules;
		private UInt32 total_num_devices;
		private UInt32 total_num_addr_devices;
		/// <summary>
		/// Starts true; TPanel adds this list's Iq and Ia to its totals only while it is set.
		/// </summary>
		private bool fitted;

		public TDeviceList(byte _max_devices)
		{
			device_list = new ArrayList();
			total_num_devices = 0;
			total_num_addr_devices = 0;
			uiTotal_NumSensors = 0;
			uiTotal_NumModules = 0;
			max_devices = _max_devices;
			list_changed = false;
			fitted = true;
		}

		/// <summary>
		/// Returns false, leaving all totals untouched, for null or for a DeviceID already listed.
		/// Example: a device with Quantity 3, Addressable true and ApplyMaxLEDLimit false raises
		/// TotalDeviceQuantity, TotalAddressableDeviceQuantity and TotalModules by 3 each.
		/// </summary>
		public bool AddDevice(TDevice the_device)
		{
			bool device_added = false;
			if (the_device != null && DeviceNotPresent(the_device.DeviceID))
			{ 
				total_num_devices += the_device.Quantity;
				if (the_device.Addressable)
				{
					total_num_addr_devices += the_device.Quantity;
				}

				// count devices that have an LED limit (modules for isolators)
				// account for some devices not being in the device list (no class - manually entered)
				if (the_device.ApplyMaxLEDLimit)
				{
					string device_class = "";
					if (db.GetClass(ref device_class, the_device.DeviceID))
					{
						if (device_class == "MOD")
						{
							uiTotal_NumModules += the_device.Quantity;
						}
						else
						{
							uiTotal_NumSensors += the_device.Quantity;
						}
					}
					else
					{
						// When db.GetClass returns false, the quantity is counted as sensors.
						uiTotal_NumSensors += the_device.Quantity;
					}
				}
				else
				{
					uiTotal_NumModules += the_device.Quantity;
				}

				device_list.Add(the_device);
				list_changed = true;
				device_added = true;
			}
			return device_added;
		}

		/// <summary>
		/// Linear scan that stops at the first matching DeviceID; an empty list gives false.
		/// </summary>
		public bool DevicePresent(UInt32 device_id)
		{
			bool device_present = false;
 			foreach (TDevice the_device in device_list)
			{
				if (the_device.DeviceID == device_id)
				{
					device_present = true;
					break;
				}
			}
			return device_present;
		}

		public bool DeviceNotPresent(UInt32 device_id)
		{
			return !DevicePresent(device_id);
		}

		/// <summary>
		/// Each total moves by the difference between the old and new quantity, using the same
		/// class test as AddDevice so the change lands in the bucket the device was first counted
		/// in. Example: Quantity 4 to 6 with a total of 10 gives 10 - 4 + 6 = 12. Returns false if
		/// no device has the id.
		/// </summary>
		public bool UpdateDeviceQuantity(UInt32 device_id, UInt16 quantity)
		{
			bool update_success = false;
			string device_class;
			foreach (TDevice the_device in device_list)
			{
				if (the_device.DeviceID == device_id)
				{
					total_num_devices = total_num_devices - the_device.Quantity + quantity;
					if (the_device.Addressable)
					{
						total_num_addr_devices = total_num_addr_devices - the_device.Quantity + quantity;
					}

					if (the_device.ApplyMaxLEDLimit)
					{
						device_class = "";
						// account for some devices not being in the device list (no class - manually entered)
						if (db.GetClass(ref device_class, the_device.DeviceID))
						{
							if (device_class == "MOD")
							{
								uiTotal_NumModules = uiTotal_NumModules - the_device.Quantity + quantity;
							}
							else
							{
								uiTotal_NumSensors = uiTotal_NumSensors - the_device.Quantity + quantity;
							}
						}
						else
						{
							uiTotal_NumSensors = uiTotal_NumSensors - the_device.Quantity + quantity;
						}
					}
					else
					{
						uiTotal_NumModules = uiTotal_NumModules - the_device.Quantity + quantity;
					}


					// Assigned only after every total has used the old Quantity; moving it earlier
					// would leave the totals unchanged.
					the_device.Quantity = quantity;
					list_changed = true;
					update_success = true;
					break;
				}
			}
			return update_success;
		}

		/// <summary>
		/// Sets Iqsingle on the first matching device; no cached total depends on it.
		/// </summary>
		public bool UpdateDeviceIqCurrent(UInt32 device_id, float iq)
		{
			bool update_success = false;
			foreach (TDevice the_device in device_list)
			{
				if (the_device.DeviceID == device_id)
				{
					the_device.Iqsingle = iq;
					list_changed = true;
					update_success = true;
					break;
				}
			}
			return update_success;
		}

		public bool UpdateDeviceIaCurrent(UInt32 device_id, float ia)
		{
			bool update_success = false;
			foreach (TDevice the_device in device_list)
			{
				if (the_device.DeviceID == device_id)
				{
					the_device.Iasingle = ia;
					list_changed = true;
					update_success = true;
					break;
				}
			}
			return update_success;
		}

		/// <summary>
		/// Scans from the end and stops at the first match, subtracting its quantity from the same
		/// buckets AddDevice added it to before RemoveAt.
		/// </summary>
		public bool RemoveDevice(UInt32 device_id)
		{
			TDevice the_device;
			bool removed = false;
			for (int i = device_list.Count - 1; i >= 0; i--)
			{
				the_device = (device_list[i] as TDevice);
				if (the_device.DeviceID == device_id)
				{
					total_num_devices -= the_device.Quantity;
					if (the_device.Addressable)
					{
						total_num_addr_devices -= the_device.Quantity;
					}
					
					if (the_device.ApplyMaxLEDLimit)
					{
						string device_class = "";
						// account for some devices not being in the device list (no class - manually entered)
						if (db.GetClass(ref device_class, the_device.DeviceID))
						{
							if (device_class == "MOD")
							{
								uiTotal_NumModules -= the_device.Quantity;
							}
							else
							{
								uiTotal_NumSensors -= the_device.Quantity;
							}
						}
						else
						{
							uiTotal_NumSensors -= the_device.Quantity;
						}
					}
					else
					{
						uiTotal_NumModules -= the_device.Quantity;
					}

					device_list.RemoveAt(i);
					list_changed = true;
					removed = true;
					break;
				}
			}
			return removed;
		}

		/// <summary>
		/// Returns null when no device has the id.
		/// </summary>
		public TDevice GetDevice(UInt32 device_id)
		{
			TDevice the_device = null;
 			foreach (TDevice a_device in device_list)
			{
				if (a_device.DeviceID == device_id)
				{
					the_device = a_device;
					break;
				}
			}
			return the_device;
		}

		public bool Fitted
		{
			get
			{
				return fitted;
			}
			set
			{
				fitted = value;
			}
		}

		/// <summary>
		/// Summed over every device on each read, whatever Fitted says; TPanel applies the Fitted
		/// check.
		/// </summary>
		public float Iq
		{
			get
			{
				float iq = 0.0F;
				foreach (TDevice a_device in device_list)
				{
					iq += a_device.Iq;
				}
				return iq;
			}
		}

		public float Ia
		{
			get
			{
				float ia = 0.0F;
				foreach (TDevice a_device in device_list)
				{
					ia += a_device.Ia;
				}
				return ia;
			}
		}

		public UInt32 TotalDeviceQuantity
		{
			get
			{
				return total_num_devices;
			}
		}

		public UInt32 TotalAddressableDeviceQuantity
		{
			get { return total_num_addr_devices; }
		}

		public uint TotalSensors
		{
			get { return uiTotal_NumSensors; }
		}

		public uint TotalModules      
		{
			get { return uiTotal_NumModules; }
		}

		public byte MaxDevices
		{
			get{return max_devices;}
		}
		
		/// <summary>
		/// Empties the list and its running totals, including TotalDeviceQuantity and the sensor
		/// and module counts.
		/// </summary>
		public void Clear()
		{
			device_list.Clear();
			total_num_devices = 0;
			total_num_addr_devices = 0;
			uiTotal_NumSensors = 0;
			uiTotal_NumModules = 0;
		}

		public int Count
		{
			get
			{
				return device_list.Count;
			}
		}

        /// <summary>
        /// foreach on this binds to the nested enumerator through the GetEnumerator pattern. True
        /// as soon as any device's single quiescent or alarm current is strictly above its ILimit;
        /// an empty list gives false.
        /// </summary>
        public bool IndividualILimitExceeded()
		{
			bool current_exceeded = false;
			foreach(TDevice device in this)
			{
				if (device.Iqsingle > device.ILimit || device.Iasingle > device.ILimit)
				{
					current_exceeded = true;
					break;
				}
			}
			return current_exceeded;
		}

		/// <summary>
		/// Device numbers are 1-based: with 3 devices, this[1] is element 0, this[3] is the last,
		/// and this[0] or this[4] throws.
		/// </summary>
		public TDevice this[byte device_no]
		{
			get
			{
				if (device_no > 0 && device_no <= device_list.Count)
					return (device_list[device_no - 1] as TDevice);
				else
					throw new Exception(device_no.ToString() + " is an invalid device number");
			}
		}

		#region Enumeration

		public DeviceListEnumerator GetEnumerator()
		{
			return new DeviceListEnumerator(this);
		}

		// Inner class implements IEnumerator interface:
		public class DeviceListEnumerator
		{
			private int i;
			private TDeviceList devices;
			public DeviceListEnumerator(TDeviceList _devices)
			{
				devices = _devices;
				// Starting at -1 makes the first MoveNext land on element 0.
				i = -1;
			}
			/// <summary>
			/// Returns false once i reaches Count; there is no Reset, so each GetEnumerator call
			/// builds a fresh enumerator.
			/// </summary>
			public bool MoveNext()
			{
				// all devices must be enumerated
				i++; 
				return (i < devices.Count); 
			}
			public TDevice Current
			{
				get 
				{
					// Adds one to map the 0-based position onto the 1-based indexer; reading
					// Current before MoveNext asks for device 0 and throws.
					return (devices[(byte)(1 + i)]); 
				}
			}
		}

        #endregion // Enumeration
    }
}
