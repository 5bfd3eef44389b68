/*
 * Loads image files into frames that don't keep the file open, and lets the user pick an image
 * file through an open dialog whose filter comes from the application's resources.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Beldator.Helpers;
using Microsoft.Win32;

namespace RenlaNor
{
	/// <summary>
	/// 图像文件的读取与选择。
	/// </summary>
	public static class BitmapHelper
	{
		/// <summary>
		/// 读取图像文件；先读入内存，文件不被锁定。失败时返回 null。
		/// </summary>
		public static BitmapFrame LoadImage(string fileName)
		{
			try
			{
				// OnLoad decodes the whole image while the stream is alive; without it the frame
				// would go on reading from a stream that the using block has already disposed.
				using (var stream = new MemoryStream(File.ReadAllBytes(fileName)))
					return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// 用打开文件对话框选择图像文件；取消时返回 null。
		/// </summary>
		public static string SelectImageFile(string currentFile, DependencyObject owner)
		{
			var dialog = new OpenFileDialog
			{
				Filter = (string)Application.Current.Resources["ImageFileFilter"],
				CheckFileExists = true
			};
			if (!string.IsNullOrEmpty(currentFile))
			{
				dialog.InitialDirectory = Path.GetDirectoryName(currentFile);
				dialog.FileName = Path.GetFileName(currentFile);
			}
			return dialog.ShowCommonDialog(owner) ? dialog.FileName : null;
		}
	}
}
