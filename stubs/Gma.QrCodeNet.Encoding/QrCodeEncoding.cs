// Stands in for the maker's outside library Gma.QrCodeNet.Encoding, which can't be had.
namespace Gma.QrCodeNet.Encoding
{
	/// <summary>
	/// QR error correction: L 7%, M 15%, Q 25%, H 30% of the code words.
	/// </summary>
	public enum ErrorCorrectionLevel
	{
		L,
		M,
		Q,
		H
	}
}

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
	/// <summary>
	/// Width of the blank margin round the symbol, in modules.
	/// </summary>
	public enum QuietZoneModules
	{
		Zero = 0,
		Two = 2,
		Four = 4
	}
}
