using System;
using System.Data;

namespace talverio.logic
{
    /// <summary>
    /// Summary description for TLoopCardSupplyBooster.
    /// </summary>
    public class TLoopCardSupplyBooster
	{
        #region DB BST Columns
        private readonly String COL_BOOSTER = "Booster BPCS";
		private readonly String COL_VS = "Vs";
		private readonly String COL_CURRENT = "I";
		private readonly String COL_EFFICIENCY = "Klce";
        #endregion

		private DataTable tbl_booster;
		private uint current_limit;

		public TLoopCardSupplyBooster(uint _current_limit, ref DataTable _tbl_booster)
		{
			// table containing the IN & OUT specifications for the voltage boosters
			current_limit = _current_limit;
			tbl_booster = _tbl_booster;
		}

		public uint CurrentLimit
		{
			set{current_limit = value;}
			get{return current_limit;}
		}

		/// <summary>
		/// Linear interpolation between the first row pair whose upper current reaches the given
		/// current; beyond the last row the last pair is extrapolated. Rows are assumed sorted by
		/// rising current.
		/// </summary>
		private float ExtrapolateEfficiency(float current)
		{
			// number table rows greater than one => linear search
			int j = 1;
			bool notfound = true;
			float Iin1 = 0;
			float Effic1 = 0.0F;
			float Iin2 = 1;
			float Effic2 = 1.0F;

			while(j < tbl_booster.Rows.Count & notfound != false)
			{
				Iin1 = (Int16)tbl_booster.Rows[j-1][COL_CURRENT];
				Effic1 = (float)tbl_booster.Rows[j-1][COL_EFFICIENCY];
				Iin2 = (Int16)tbl_booster.Rows[j][COL_CURRENT];
				Effic2 = (float)tbl_booster.Rows[j][COL_EFFICIENCY];
				if (Iin2 >= current)
				{
					notfound = false;
				}
				else
				{
					j++;
				}
			}

			// Example: rows (100 mA, 0.8) and (200 mA, 0.9) at 150 mA give 0.85. Equal currents in
			// a row pair divide by zero.
			float Effic = ((Effic2 - Effic1)/(Iin2 - Iin1)*(current - Iin1)) + Effic1;
			return Effic;
		}

		public float CalculateEfficiency(float current)
		{
			// calculate efficiency factor based on the amount of current being drawn
			float Effic;
			switch (tbl_booster.Rows.Count)
			{
				case 0:
					// no data in table => no limits => 100% Efficiency always
					Effic = 1.0F;
					break;
				case 1:
					// value taken to be conservative - select 'first' value
					Effic = (float)tbl_booster.Rows[0][COL_EFFICIENCY];
					break;
				default:
					Effic = ExtrapolateEfficiency(current);
					break;
			}
			return Effic;
		}

		public float CalculateCurrentAtOutputAtVs(float vs, float iin)
		{
			/////////////////////////////////////////
			// scale parameters to 24V model values
			/////////////////////////////////////////
			float ratio = 0;
			// Scales the current to its 24 V equivalent before the efficiency lookup, e.g. 36 V,
			// 100 mA becomes 66.7 mA. Vs of zero divides by zero.
			ratio = 24.0F / vs; 
			iin = iin * ratio;

			float Effic = CalculateEfficiency(iin);
			float Iax = iin * Effic;
			return Iax;
		}

		public float CalculateCurrentAtInputAt24V(float vs, float iout)
		{
			float Effic = CalculateEfficiency(iout);
			// Inverse of the output calculation: divides out efficiency and rescales from Vs to
			// the 24 V supply.
			float Ia24V = ((iout / Effic) * (vs/24));
			return Ia24V;
		}

	}
}
