/*
 * Enumerations of text line mode, text line spacing and image colour mode for item contents.
 */
namespace RenlaNor.Objects
{
	/// <summary>文本的行模式。</summary>
	public enum TextLineMode
	{
		SingleLine,
		MultiLine,
		Couplet,
		Other
	}

	/// <summary>文本的行距。</summary>
	public enum TextLineSpace
	{
		Single,
		Line1_2,
		Line1_5,
		Line2_0,
		Custom
	}

	/// <summary>图像的颜色模式。</summary>
	public enum ImageColorMode
	{
		BlackWhite,
		GrayColor,
		TrueColor
	}
}
