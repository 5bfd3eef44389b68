// Stands in for the maker's outside library Dz (Dz.Barcode1D.Encoding), which can't be had.
namespace Dz.Barcode1D.Encoding
{
	public enum CodeEncodingType
	{
		Code39,
		Interleaved2Of5,
		Codabar,
		Code128
	}

	/// <summary>
	/// Check character: Mod43 for Code 39, Mod10 for Interleaved 2 of 5, Mod16 for Codabar.
	/// </summary>
	public enum VerifyCharType
	{
		None,
		Mod43,
		Mod10,
		Mod16
	}

	/// <summary>
	/// Start and stop characters of Codabar.
	/// </summary>
	public enum CodabarLeadingChar
	{
		A,
		B,
		C,
		D
	}

	public enum Code128CodeSet
	{
		Auto,
		A,
		B,
		C
	}

	/// <summary>
	/// Where the human-readable text goes.
	/// </summary>
	public enum ReadableTextPosition
	{
		None,
		Top,
		Bottom
	}
}
