namespace talverio.logic
{
	public enum TCondition { pass, warning, fail };
	/// <summary>
	/// The values are explicit, so any integer cast to or from these types depends on them.
	/// </summary>
	public enum TPanelType { type_ZX = 0x01, type_DX = 0x02, type_DXc = 0x03 };
	public enum TLpProtocol
	{
		/// <summary>
		/// The protocol codes have gaps, so do not step through them by incrementing.
		/// </summary>
		apollo = 0x0000, hochiki = 0x0002, nittan  = 0x0003, ssensor = 0x0005, mias   = 0x0006, honeywell = 0x0008
	};
	public enum TCardType { type_AUX, type_SDR, type_OPTIONAL };
	/// <summary>
	/// The values are those of the Type column of the panel card table.
	/// </summary>
	public enum TOptCardType : byte { operational = 0x01 };
}
