using System;
using System.Data;
using System.Collections;

namespace talverio.logic
{
	/// <summary>
	/// Summary description for TLoopList.
	/// </summary>
	public class TLoopList
	{

		private ArrayList loop;
		private TLpProtocol loop_protocol;
		private TLoopCardSupplyBooster booster;

		public TLoopList(TLpProtocol _loop_protocol, TLoopCard loop_card, byte qty_of_loops, byte max_addr_devices, 
			UInt32 _iblimit, byte qty_leds, float iled, ref DataTable tbl_booster_efficiency,
			byte qty_loop_splitters, float iLoopSplitter)
		{

			// loop card refers to the loop card specification in use by each of the loops
			loop_protocol = _loop_protocol;
			loop = new ArrayList();
			// Loops are numbered from 1 and all share the same loop card instance passed in.
			for (byte i=0; i < qty_of_loops; i++)
			{
				loop.Add(new TLoop((byte)(1 + i), loop_card, max_addr_devices, qty_leds, iled));
				this[(byte)(1 + i)].LoopSplitter = new TLoop.TLoopSplitter(qty_loop_splitters, iLoopSplitter);
			}
			booster = new TLoopCardSupplyBooster(_iblimit, ref tbl_booster_efficiency);
		}

		public TLoop this[byte loop_no]
		{
			get
			{
				if (loop_no > 0 && loop_no <= loop.Count)
					return (loop[loop_no - 1] as TLoop);
				else
					throw new Exception(loop_no.ToString() + "is an invalid loop number");
			}
		}

		public byte Count
		{
			get
			{
				return (byte)loop.Count;
			}
		}

		public byte QuantityFitted
		{
			get
			{
				byte fitted = 0;
				foreach (TLoop l in this)
				{
					if (l.Fitted) 
					{
						// only count fitted loops (true)
						fitted++;
					}
				}
				return fitted;
			}
		}

		public float Ilq
		{
			get
			{
				////////////////////////////////////////////////////////////
				// return current (at Vin=24V) quiescent for the loopcard 
				// which does not vary with loop
				////////////////////////////////////////////////////////////

				TLoop l = (TLoop)loop[0];
                float iout_at_lc = booster.CalculateCurrentAtOutputAtVs(l.Spec.Vs, l.Spec.Icard); // current at the individual loop terms

				float iout_at_all_lc = 0.0F;
				
				// allow for current lost through dependent booster circuit
				foreach (TLoop a_loop in loop)
				{
                    if (a_loop.Fitted) 
					{
                        // Each fitted loop adds its own draw plus the card's converted supply
                        // current; unfitted loops add nothing.
                        iout_at_all_lc += a_loop.Iq + iout_at_lc;
					}
				}

				// input current at 24V
				return(booster.CalculateCurrentAtInputAt24V(l.Spec.Vs, iout_at_all_lc));
			}
		}

		public float Ila
		{
			get
			{
				//////////////////////////////////////////
				// return Ila for the loopcard at 24V
				//////////////////////////////////////////

				TLoop l = (TLoop)loop[0];
                float iout_at_lc = booster.CalculateCurrentAtOutputAtVs(l.Spec.Vs, l.Spec.Icard); // current at the individual loop terms
				
				// allow for current lost through dependent booster circuit
				float iout_at_all_lc = 0.0F;
				foreach (TLoop a_loop in loop)
				{
                    if (a_loop.Fitted) 
					{
                        iout_at_all_lc += a_loop.Ia + iout_at_lc;
					}
				}

				// input current at 24V
				return(booster.CalculateCurrentAtInputAt24V(l.Spec.Vs, iout_at_all_lc));
			}
		}

		public float IMax
		{
			get
			{
				float ila = Ila;
				float ilq = Ilq;
				if (ila < ilq)
				{
					ila = ilq;
				}
				return ila;
			}
		}

		public float IMaxPercentage
		{
			get
			{
				// Percentage of the booster current limit; a limit of zero gives infinity or NaN.
				return((IMax / booster.CurrentLimit)*100.0F);
			}
		}

		public float GetCurrentAt24VInQuiescentForLoop(byte loop_no)
		{
			TLoop l = this[loop_no];
			float iin24v = 0.0F;

			if (l.Fitted)
			{
				float Iout = booster.CalculateCurrentAtOutputAtVs(l.Spec.Vs, l.Spec.Icard);
				
				// allow for current lost through dependent booster circuit
				float iout_at_all_lc = 0.0F;
				foreach (TLoop a_loop in loop)
				{
					if (a_loop.Fitted) 
					{
						iout_at_all_lc += (a_loop.Iq  + Iout);
					}
				}
				// Efficiency comes from the whole card load so per-loop figures add up to the
				// totals in Ilq.
				float Effic = booster.CalculateEfficiency(iout_at_all_lc);

				// input current at Vin=24V
				iin24v = ((l.Iq + Iout)/ Effic) * (l.Spec.Vs / 24.0F);
			}
			return iin24v;
		}

		public float GetCurrentAt24VInAlarmForLoop(byte loop_no)
		{
			TLoop l = this[loop_no];
			float iin24v = 0.0F;

			if (l.Fitted)
			{
				float Iout = booster.CalculateCurrentAtOutputAtVs(l.Spec.Vs, l.Spec.Icard);

				// allow for current lost through dependent booster circuit
				float iout_at_all_lc = 0.0F;
				foreach (TLoop a_loop in loop)
				{
					if (a_loop.Fitted) 
					{
						iout_at_all_lc += (a_loop.Ia  + Iout);
					}
				}
				float Effic = booster.CalculateEfficiency(iout_at_all_lc);

				// input current at Vin=24V
				iin24v = ((l.Ia + Iout)/ Effic) * (l.Spec.Vs / 24.0F);
			}
			return iin24v;
		}

		public UInt32 BoosterILimit
		{
			get
			{
				return booster.CurrentLimit;
			}
		}

		public TCondition State
		{
			get
			{
				TCondition s = TCondition.pass;
				foreach (TLoop l in loop)
				{
					// Unfitted loops never fail the list.
					if (l.Fitted && l.State == TCondition.fail)
					{
						s = TCondition.fail;
						break;
					}
				}
				return s;
			} 
		}

		public TLpProtocol Protocol
		{
			get{return loop_protocol;}
		}

		public string ProtocolName
		{
			get
			{
				string protocol_name = "?";
				switch (loop_protocol)
				{
					case TLpProtocol.apollo:
						protocol_name = "Apollo";
						break;
					case TLpProtocol.hochiki:
						protocol_name = "Hochiki";
						break;
					case TLpProtocol.nittan:
						protocol_name = "Nittan";
						break;
					case TLpProtocol.ssensor:
						protocol_name = "System Sensor";
						break;
					case TLpProtocol.mias:
						protocol_name = "GARLEREL";
						break;
					case TLpProtocol.honeywell:
						protocol_name = "Honeywell";
						break;
					default:
						break;
				}
				return protocol_name;
			}
		}

		#region Enumeration

		public LoopListEnumerator GetEnumerator()
		{
			return new LoopListEnumerator (this);
		}

		// Inner class implements IEnumerator interface:
		public class LoopListEnumerator
		{
			private int i;
			private TLoopList loops;
			public LoopListEnumerator(TLoopList _loops)
			{
				loops = _loops;
				i = -1;
			}
			public bool MoveNext()
			{
				// all loops must be enumerated
				i++; 
				return (i < loops.Count); 
			}
			public TLoop Current
			{
				get 
				{
					return (loops[(byte)(1 + i)]); 
				}
			}

		} 
		#endregion
	} 

}
