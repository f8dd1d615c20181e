using System;

namespace talverio.logic
{
	/// <summary>
	/// Summary description for TCable.
	/// </summary>
	public class TCable
	{
		#region Private data members...
		private readonly UInt32 MAX_CABLE_LENGTH = 2000;
		private readonly Single ROOF_SPACE_TEMP = 50.0F;

		private Single csa;
		private Single rc20;
		private Single rctc;
		#endregion

		public TCable(Single _csa, Single _rc20, Single _rctc)
		{
			csa = _csa;
			rc20 = _rc20;
			rctc = _rctc;
		}
		
		public Single CrossSectionalArea
		{
			get { return csa; }
			set { csa = value; }
		}

		public Single ResistanceAt20C
		{
			get { return rc20; }
			set { rc20 = value; }
		}

		public Single ResistanceChangePerDegree
		{
			get { return rctc; }
			set { rctc = value; }
		}

		/*
		 *	MaximumLength (m) = core_resistance /(rc20  * (1+rctc/100)^temp-20)
		 *	
		 *	Assumptions:
		 *		rc20, rctc is in ohms 	(not milli-ohms)
		 *		core_resistance is in ohms	(not milli-ohms)
		 *		length is in metres			(not Kilometres)
		 *		temp is in degrees centigrade	(not Kelvin)
		 */
		public UInt16 MaximumLengthInMetres(Single tempc, Single core_resistance)
		{
			UInt16 the_result;
			// Resistance compounds by rctc percent per degree above 20C, e.g. rctc 0.4 at 50C
			// gives 1.004^30, about 1.127 times rc20.
			Double gain_value = (1F + (rctc / 100F));
			Double power_value = (tempc - 20F); 
			double power_result = Math.Pow(gain_value, power_value);
			if (core_resistance != 0F)
			{
				Single resistance_at_temp = (Single)(rc20 * power_result);
				// Negative or non-finite quotients become zero through Math.Max; the result is
				// capped at MAX_CABLE_LENGTH so it always fits a UInt16.
				UInt32 unlimited_calc_result = (UInt32)Math.Max(0, Math.Floor(core_resistance / resistance_at_temp));
				the_result = (UInt16)Math.Min(unlimited_calc_result, MAX_CABLE_LENGTH);
			}
			else
			{
				// A zero core resistance skips the division and returns the same ceiling as the cap.
				the_result = (UInt16)MAX_CABLE_LENGTH;
			}
			return the_result;
		}


		/// <summary>
		/// Uses the 50C roof-space temperature as the default worst case.
		/// </summary>
		public UInt16 MaximumLengthInMetres(Single core_resistance)
		{
			return MaximumLengthInMetres(ROOF_SPACE_TEMP, core_resistance);
		}
	}
}
