// Stands in for the maker's outside library Dz.PDF417Net.Encoding, which can't be had.
namespace Dz.PDF417Net.Encoding
{
	/// <summary>
	/// Compaction of the data: Auto picks per segment.
	/// </summary>
	public enum CodeEncodingMode
	{
		Auto,
		Text,
		Byte,
		Numeric
	}

	/// <summary>
	/// PDF417 error correction level 0 to 8 (2 to 512 correction code words).
	/// </summary>
	public enum ErrorCorrectionLevel
	{
		Level0,
		Level1,
		Level2,
		Level3,
		Level4,
		Level5,
		Level6,
		Level7,
		Level8
	}
}
