using System;
using System.Windows;
using Microsoft.Win32;

namespace RenlaNor
{
	/// <summary>
	/// 自动记住窗口位置：打开时恢复窗口的位置、大小和状态，关闭时保存在给定的注册表路径下。
	/// </summary>
	public class SaveWindowPosition
	{
		private readonly Window window;
		private readonly string registryPath;

		public SaveWindowPosition(Window window, string registryPath)
		{
			this.window = window;
			this.registryPath = registryPath;
			window.SourceInitialized += (s, e) => Restore();
			// Saved while the window still has its place, after the owner's own Closing handler
			// (attached before this one) has let the close go on.
			window.Closing += (s, e) => { if(!e.Cancel) Save(); };
		}

		private void Restore()
		{
			using(RegistryKey key = RegistryKeyExtension.OpenSubKey(registryPath, false))
			{
				if(key == null)
					return;
				int width = key.GetInt("Width", 0);
				int height = key.GetInt("Height", 0);
				if(width <= 0 || height <= 0)
					return;
				// A place that no screen shows any more is not taken.
				Rect bounds = new Rect(key.GetInt("Left", 0), key.GetInt("Top", 0), width, height);
				if(!bounds.IntersectsWith(new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight)))
					return;
				window.WindowStartupLocation = WindowStartupLocation.Manual;
				window.Left = bounds.Left;
				window.Top = bounds.Top;
				window.Width = bounds.Width;
				window.Height = bounds.Height;
				if(key.GetEnum("State", WindowState.Normal) == WindowState.Maximized)
					window.WindowState = WindowState.Maximized;
			}
		}

		private void Save()
		{
			using(RegistryKey key = RegistryKeyExtension.OpenSubKey(registryPath, true))
			{
				if(key == null)
					return;
				// RestoreBounds keeps the normal place of a maximized or minimized window.
				Rect bounds = window.RestoreBounds;
				key.SetInt("Left", (int)bounds.Left);
				key.SetInt("Top", (int)bounds.Top);
				key.SetInt("Width", (int)bounds.Width);
				key.SetInt("Height", (int)bounds.Height);
				key.SetEnum("State", window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState);
			}
		}
	}
}
