/*
 * Exposes a control's font style as booleans. Bold and italic read and write the owner control's
 * FontWeight and FontStyle, while underline and strikethrough live only here and become a
 * TextDecorationCollection on request.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenlaNor.Objects
{
	/// <summary>
	/// 项目的字体样式：粗体、斜体写到所属控件的 FontWeight、FontStyle；
	/// 下划线、删除线保存在这里，并给出相应的 TextDecorations。
	/// </summary>
	public class FontStyleHelper
	{
		private readonly Control owner;
		private bool underline, strikethrough;

		public FontStyleHelper(Control owner)
		{
			this.owner = owner;
		}

		public bool FontBold
		{
			// Any OpenType weight of 700 or more, ExtraBold for example, reads as bold; setting
			// false writes Normal.
			get { return owner.FontWeight.ToOpenTypeWeight() >= FontWeights.Bold.ToOpenTypeWeight(); }
			set { owner.FontWeight = value ? FontWeights.Bold : FontWeights.Normal; }
		}

		public bool FontItalic
		{
			// Oblique also reads as italic.
			get { return owner.FontStyle != FontStyles.Normal; }
			set { owner.FontStyle = value ? FontStyles.Italic : FontStyles.Normal; }
		}

		public bool Underline
		{
			get { return underline; }
			set { underline = value; }
		}

		public bool Strikethrough
		{
			get { return strikethrough; }
			set { strikethrough = value; }
		}

		/// <summary>当前的下划线、删除线。</summary>
		public TextDecorationCollection TextDecorations
		{
			get
			{
				// A new frozen collection is built on each read, so later flag changes do not
				// alter one already returned.
				var decorations = new TextDecorationCollection();
				if (underline)
					decorations.Add(System.Windows.TextDecorations.Underline);
				if (strikethrough)
					decorations.Add(System.Windows.TextDecorations.Strikethrough);
				decorations.Freeze();
				return decorations;
			}
		}
	}
}
