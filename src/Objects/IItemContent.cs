/*
 * Interfaces that item contents on a label implement. IItemContent is the base contract. Most of
 * the others are empty markers that say which properties apply, such as font, font size and
 * alignment, or which dimension cannot change. A few let a content compute its own font size or
 * size.
 */
using System.Windows;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 标签上的项目内容。
	/// </summary>
	public interface IItemContent
	{
		ItemTypeDesc ItemTypeDesc { get; }
		UcPropertyPage CreatePropertyPage();
		/// <summary>计算新项目的最小大小和合适大小。</summary>
		void CalcInitSize(ref Size minSize, ref Size preferSize);
	}

	/// <summary>有字体的项目。</summary>
	public interface IFontFamily { }

	/// <summary>可以设置字号的项目（Control.FontSize）。</summary>
	public interface IFontSize { }

	/// <summary>自己计算字号和大小的项目。</summary>
	public interface IFontSize2
	{
		double GetFontSize();
		void SetFontSize(double fontSize, ref Size? preferSize);
	}

	/// <summary>有字体样式的项目。</summary>
	public interface IFontStyle
	{
		bool FontBold { get; set; }
		bool FontItalic { get; set; }
		bool Underline { get; set; }
		bool Strikethrough { get; set; }
	}

	/// <summary>可以设置水平对齐的项目（Control.HorizontalContentAlignment）。</summary>
	public interface IHorizontalContentAlignment { }

	/// <summary>可以设置垂直对齐的项目（Control.VerticalContentAlignment）。</summary>
	public interface IVerticalContentAlignment { }

	/// <summary>自己计算大小的项目。</summary>
	public interface IOwnerCalcSize
	{
		/// <summary>
		/// preferSize is passed by ref, so the content can replace it with a size it computes
		/// itself.
		/// </summary>
		void OwnerCalcSize(ref Size preferSize);
	}

	/// <summary>有自己大小的项目。</summary>
	public interface IObjectSize { }

	/// <summary>宽度不能改变的项目。</summary>
	public interface INChangeWidth { }

	/// <summary>高度不能改变的项目。</summary>
	public interface INChangeHeight { }
}
