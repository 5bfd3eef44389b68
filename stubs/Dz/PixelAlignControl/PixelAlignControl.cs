// Stands in for the maker's outside library Dz (Dz.PixelAlignControl), which can't be had.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dz.PixelAlignControl
{
	/// <summary>
	/// A control drawn in printer dots: its sizes are whole pixels of the label's printer,
	/// whose resolution comes from the inherited DpiX/DpiY set on a parent (96 if none is set).
	/// </summary>
	public class PixelAlignControl : Control
	{
		public static readonly DependencyProperty DpiXProperty = DependencyProperty.RegisterAttached("DpiX",
			typeof(double), typeof(PixelAlignControl),
			new FrameworkPropertyMetadata(96.0, FrameworkPropertyMetadataOptions.Inherits, OnVisualValueChanged));
		public static readonly DependencyProperty DpiYProperty = DependencyProperty.RegisterAttached("DpiY",
			typeof(double), typeof(PixelAlignControl),
			new FrameworkPropertyMetadata(96.0, FrameworkPropertyMetadataOptions.Inherits, OnVisualValueChanged));

		public static double GetDpiX(DependencyObject d) { return (double)d.GetValue(DpiXProperty); }
		public static void SetDpiX(DependencyObject d, double value) { d.SetValue(DpiXProperty, value); }
		public static double GetDpiY(DependencyObject d) { return (double)d.GetValue(DpiYProperty); }
		public static void SetDpiY(DependencyObject d, double value) { d.SetValue(DpiYProperty, value); }

		/// <summary>
		/// Property callback of every value that changes the drawing: renders again.
		/// </summary>
		protected static void OnVisualValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as PixelAlignControl;
			if (control == null)
				return;
			var cache = control as ContentCacheControl;
			if (cache != null)
				cache.UpdateVisualCache();
			control.InvalidateVisual();
		}

		public PixelAlignHelper GetPixelAlignHelper()
		{
			return new PixelAlignHelper(GetDpiX(this), GetDpiY(this));
		}

		/// <summary>
		/// Draws the dark modules of a 2D code row by row, each run of dark modules as one rectangle,
		/// from the module (left, top) on.
		/// </summary>
		protected void DrawModules(DrawingContext drawingContext, Func<int, int, bool> isDark, int cols, int rows,
			int left, int top, double moduleWidth, double moduleHeight)
		{
			for (int y = 0; y < rows; y++)
			{
				for (int x = 0; x < cols; )
				{
					if (!isDark(x, y))
					{
						x++;
						continue;
					}
					int start = x;
					while (x < cols && isDark(x, y))
						x++;
					drawingContext.DrawRectangle(Foreground, null,
						new Rect((left + start) * moduleWidth, (top + y) * moduleHeight, (x - start) * moduleWidth, moduleHeight));
				}
			}
		}
	}

	/// <summary>
	/// Turns printer pixels into WPF units (1/96 inch) at the printer's resolution.
	/// </summary>
	public class PixelAlignHelper
	{
		private readonly double dpiX, dpiY;

		public PixelAlignHelper(double dpiX, double dpiY)
		{
			this.dpiX = dpiX > 0 ? dpiX : 96;
			this.dpiY = dpiY > 0 ? dpiY : 96;
		}

		public double PixelToWidth(double pixels) { return pixels * 96 / dpiX; }
		public double PixelToHeight(double pixels) { return pixels * 96 / dpiY; }
	}

	/// <summary>
	/// A PixelAlignControl that keeps what it draws: UpdateContentCache loads the content,
	/// UpdateVisualCache makes the shown form of it; both run on load and when their values change.
	/// </summary>
	public class ContentCacheControl : PixelAlignControl
	{
		public ContentCacheControl()
		{
			Loaded += (sender, e) => UpdateAll();
		}

		protected static void OnContentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var control = d as ContentCacheControl;
			if (control != null)
				control.UpdateAll();
		}

		private void UpdateAll()
		{
			UpdateContentCache();
			UpdateVisualCache();
			InvalidateVisual();
		}

		public virtual void UpdateContentCache() { }
		public virtual void UpdateVisualCache() { }
	}
}
