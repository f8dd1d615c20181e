/*
 * Models one panel's supply current and battery sizing by combining base quiescent and alarm
 * currents with a TLoopList and two TDeviceList collections, aux and onboard. Ibq and Iba add the
 * base, loop and fitted list currents. When the panel has its own boost current limit, IbQ and IbA
 * take the loop current back out, and the loop current is then judged against IBoostLimit instead
 * of ILimit. MinimumBatteryCapacity turns Ibq and Iba into a capacity figure, and State fails the
 * panel if any loop, device, current or battery check fails.
 */
using System;
using System.Data;

namespace talverio.logic
{
	/// <summary>
	/// Summary description for TPanel.
	/// </summary>
	public class TPanel
	{
		public const float FAIL_CONDITION = 1.0F;
		public const float WARNING_CONDITION = 0.9F; 

		/// <summary>
		/// IbQ and IbA are compared with this and divided by it for the percentages; zero makes
		/// those percentages infinite or NaN.
		/// </summary>
		private float ilimit; 
		private TLoopList loops;
		private TDeviceList aux;
		private TDeviceList onboard_circuits;
		private string name;
		private float base_iq;
		private float base_ia;
		private byte tq_hours;			// battery standby quiescent requirement in hours
		private byte ta_mins;			// battery standby alarm requirement in minutes
		private byte max_ah;			// maximum battery ah capacity for the panel type
		private byte ext_psu_max_ah;	// maximum external psu battery ah capacity for the panel type

		/// <summary>
		/// Applied in the constructor and changeable through BatteryQTimeInHours and
		/// BatteryATimeInMinutes.
		/// </summary>
		private readonly byte DEFAULT_STANDBY_Q_TIME = 24;
		private readonly byte DEFAULT_STANDBY_A_TIME = 30;

		/// <summary>
		/// Scales the summed quiescent and alarm charge in MinimumBatteryCapacity.
		/// </summary>
		private readonly float BFPSA_SAFETY_FACTOR = 1.25F;

		private float iboostLimit;			// Main PSU current draw limit
		private bool HasBoostCurrLimit;

		private TPanelType type;

		public TPanel(string _name, TPanelType _type, float _ilimit, float _base_iq, float _base_ia,
						byte _max_ah, byte _ext_psu_max_ah, TLpProtocol protocol, TLoopCard loop_card, byte qty_of_loops, byte qty_devices_per_loop, 
						UInt32 iblimit, byte qty_leds_per_loop, float iled, ref DataTable tbl_bst_efficiency, 
						float _iboostLimit, bool _HasBoostCurrLimit, byte qty_of_loop_splitter, float loopSplitterCurrent,
						float remoteLEDcurrent)
		{
			name = _name;
			ilimit = _ilimit;
			base_iq = _base_iq;
			base_ia = _base_ia;
			max_ah = _max_ah;
			ext_psu_max_ah = _ext_psu_max_ah;

			// do a deep copy of the loop card as is needed for each loop i.e. multiple
			// loops of the same card not all referring to the same card object in memory
			loops = new TLoopList(protocol, new TLoopCard(loop_card), qty_of_loops, qty_devices_per_loop, iblimit, qty_leds_per_loop, iled, ref tbl_bst_efficiency, qty_of_loop_splitter, loopSplitterCurrent); 
			// Sets the same remote LED current on every loop after TLoopList has built them.
			foreach (TLoop l in loops)
				l.RemoteLED.Current = remoteLEDcurrent;
			// Both lists report 100 as MaxDevices and start Fitted.
			aux = new TDeviceList(100);
			onboard_circuits = new TDeviceList(100);
			type = _type;
			iboostLimit = _iboostLimit;
			HasBoostCurrLimit = _HasBoostCurrLimit;
			tq_hours = DEFAULT_STANDBY_Q_TIME;
			ta_mins = DEFAULT_STANDBY_A_TIME;
		}

		#region Ir calculations

		public TLoopList Loop
		{
			get{return loops;}
		}

		public TDeviceList Aux
		{
			get{return aux;}
		}

		public TDeviceList Onboard
		{
			get{return onboard_circuits;}
		}

		public float ILpQ 
		{
			get{return loops.Ilq;}
		}

		public float ILpA
		{
			get{return loops.Ila;}
		}

		/// <summary>
		/// Example: base 50, loops 100, fitted aux 20 and unfitted onboard 30 gives 170.
		/// </summary>
		public float Ibq
		{
			get
			{
                float Iq = base_iq + loops.Ilq;
								
				if (Aux.Fitted)
				{
					Iq += Aux.Iq;
				}

				if (Onboard.Fitted)
				{
					Iq += Onboard.Iq;
				}

				return Iq;
			}
		}

		public float Iba
		{
			get
			{
				float Ia = base_ia + loops.Ila;
				if (Aux.Fitted)
				{
					Ia += Aux.Ia;
				}
				if (Onboard.Fitted)
				{
					Ia += Onboard.Ia;
				}
				return Ia;
			}
		}

		/// <summary>
		/// With a boost limit, the loop share is removed: Ibq 170 with ILpQ 100 gives 70.
		/// </summary>
		public float IbQ
		{
			get
			{
				float Iq;
				if (HasBoostCurrentLimit)
				{
					Iq = Ibq - ILpQ;
				}
				else
				{
					Iq = Ibq;
				}
				return Iq;
			}
		}

		public float IbA
		{
			get
			{
				float Ia;
				if (HasBoostCurrentLimit)
				{
					Ia = Iba - ILpA;
				}
				else
				{
					Ia = Iba;
				}
				return Ia;
			}
		}

		/// <summary>
		/// Larger of IbQ and IbA; a tie returns IbA.
		/// </summary>
		public float MaxI
		{
			get
			{
				float maxi;
				float iq = IbQ;
				float ia = IbA;
				if (iq > ia)
				{
					maxi = iq;
				}
				else
				{
					maxi = ia;
				}
				return maxi;
			}
		}

		/// <summary>
		/// Example: MaxI 450 with ilimit 1500 gives 30.
		/// </summary>
		public float MaxIPercent
		{
			get
			{
				return((MaxI/ilimit)*100.0F);
			}
		}

		/// <summary>
		/// Percentage of the current limit that the Main PSU is operating. 
		/// This value will be greater if loop booster current is taken into account.
		/// </summary>
		public float IbaCurrentLimitPercent
		{
			get
			{
				return((IbA/ilimit)*100.0F);
			}
		}

		public float IbqCurrentLimitPercent
		{
			get
			{
				return((IbQ/ilimit)*100.0F);
			}
		}

		#endregion

		#region Property ILimit

		public float ILimit
		{
			get{return ilimit;}
			set{ilimit = value;}
		}


		/// <summary>
		/// Falls back to the booster limit TLoopList was built with when the panel has no boost
		/// limit of its own.
		/// </summary>
		public float IBoostLimit
		{
			get
			{
				if (HasBoostCurrentLimit)
				{
					return iboostLimit;
				}
				else
				{
					return loops.BoosterILimit;
				}
			}
		}

		/// <summary>
		/// Both branches measure loops.IMax; only the limit it is divided by differs.
		/// </summary>
		public float LpBoostMaxIPercentage
		{
			get
			{
				if (HasBoostCurrentLimit)
				{
					return((loops.IMax / IBoostLimit)*100.0F);
				}
				else
				{
					return(loops.IMaxPercentage);
				}
			}
		}

		public bool HasBoostCurrentLimit
		{
			get
			{
				return HasBoostCurrLimit;
			}
			set
			{
				HasBoostCurrLimit = value;
			}
		}

		#endregion

		#region Battery sizing

		public byte BatteryQTimeInHours
		{
			set{tq_hours = value;}
			get{return tq_hours;}
		}

		public byte BatteryATimeInMinutes
		{
			set{ta_mins = value;}
			get{return ta_mins;}
		}

		public float MinimumBatteryCapacity()
		{
			// Example: Ibq 100, Iba 500, 24 hours and 30 minutes give (0.1 × 24 + 0.5 × 0.5) ×
			// 1.25 = 3.3125, then 3.3625 after the addition, which rounds to 3.4.
			float battery_capacity=BFPSA_SAFETY_FACTOR*((Ibq/1000.0F) * tq_hours  + (Iba/ 1000.0F) * (ta_mins / 60.0F));
			
			/////////////////////////////////////////////////
			// additional safety factor added on 13/03/2006 
			/////////////////////////////////////////////////
			battery_capacity = battery_capacity + 0.05F;

			// Math.Round with no mode rounds midpoints to even.
			battery_capacity = (float) Math.Round(battery_capacity, 1);
			return battery_capacity;
		}

		/// <summary>
		/// The getter adds ext_psu_max_ah when an external PSU is fitted, while the setter writes
		/// only max_ah, so the value read can exceed the value set.
		/// </summary>
		public byte MaxBatteryCapacity
		{
			get
			{
				byte max_batt_capacity;

				if (global.IsExtPsuFitted)
				{
					max_batt_capacity = (byte)(max_ah + ext_psu_max_ah);
				}
				else
				{
					max_batt_capacity = max_ah;
				}
				
				return max_batt_capacity;
			}
			set
			{
				max_ah = value;
			}
		}
		
		#endregion

		#region General Properties
		public string Name
		{
			set{name = value;}
			get{return name;}
		}

		public float BaseIq
		{
			set{base_iq = value;}
			get{return base_iq;}
		}

		public float BaseIa
		{
			set{base_ia = value;}
			get{return base_ia;}
		}

		public TPanelType Type
		{
			get{return type;}
		}

		/// <summary>
		/// Returns an empty string for any type other than these three.
		/// </summary>
		public string TypeName
		{
			get
			{
				string ret_value = "";
				switch (type)
				{
					case(TPanelType.type_ZX):
						ret_value = "ZX";
						break;
					case(TPanelType.type_DX):
						ret_value = "DX";
						break;
					case(TPanelType.type_DXc):
						ret_value = "DXc";
						break;
				}
				return ret_value;
			}
		}

		public TCondition State
		{
			get
			{
				TCondition s = TCondition.pass;
				// The checks short-circuit left to right, so the battery calculation runs only
				// when every earlier check passes; loop currents are compared with IBoostLimit and
				// panel currents with ILimit.
				if (loops.State != TCondition.pass || 
					Aux.IndividualILimitExceeded() || 
					Onboard.IndividualILimitExceeded() ||
					IbA > ILimit ||
					IbQ > ILimit ||
					ILpA > IBoostLimit ||
					ILpQ > IBoostLimit ||
					MinimumBatteryCapacity() > MaxBatteryCapacity)
				{
					s = TCondition.fail;
				}
				return s;
			} 
		}
		#endregion
	}
}
