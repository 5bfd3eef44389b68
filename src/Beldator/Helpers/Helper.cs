/*
 * Gathers WPF UI helpers. Every MyMessageBox overload funnels into one Show. That Show resolves an
 * owner through WindowExtension.GetOwner, uses ApplicationTitle when the caption is empty, and
 * wraps the box in SpyCenterToActive, which calls the native DZSpyCenterToActive with 1 on
 * construction and 0 on disposal. CommonDialogExtension uses the same bracket and owner lookup for
 * common dialogs. OverrideCursor swaps Mouse.OverrideCursor for one instance at a time, and
 * OverrideBusyCursor can queue its own disposal on the dispatcher. The remaining extensions
 * compare or clone objects through XAML, open and close dialogs, and move keyboard focus.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Controls;


namespace Beldator.Helpers
{
    /// <summary>
    /// Overloads that omit an argument pass a null caption, the OK button, the Information icon,
    /// MessageBoxResult.None and MessageBoxOptions.None.
    /// </summary>
    public sealed class MyMessageBox
    {
        /// <summary>
        /// Used as the caption whenever a caller passes a null or empty one; App's static
        /// constructor sets it to an empty string.
        /// </summary>
        public static String ApplicationTitle = string.Empty;

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText)
        {
            return Show(owner, messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.None);
        }

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText, string caption)
        {
            return Show(owner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.None);
        }

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return Show(owner, messageBoxText, caption, button, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.None);
        }

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(owner, messageBoxText, null, button, icon, MessageBoxResult.None, MessageBoxOptions.None);
        }

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(owner, messageBoxText, caption, button, icon, MessageBoxResult.None, MessageBoxOptions.None);
        }

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return Show(owner, messageBoxText, null, button, icon, defaultResult, MessageBoxOptions.None);
        }

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return Show(owner, messageBoxText, caption, button, icon, defaultResult, MessageBoxOptions.None);
        }

        public static MessageBoxResult Show(System.Windows.DependencyObject owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options)
        {
            // Brackets the box with DZSpyCenterToActive(1) and (0). A null owner, or one not
            // inside a window, falls back to the main window; with none, the box has no owner.
            using (SpyCenterToActive spy = new SpyCenterToActive())
            {
                Window ow = WindowExtension.GetOwner(owner);
                if (string.IsNullOrEmpty(caption))
                    caption = ApplicationTitle; 
                return ow == null
                    ? MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options)
                    : MessageBox.Show(ow, messageBoxText, caption, button, icon, defaultResult, options);
            }
        }
    }

    /// <summary>
    /// The sound types of user32 MessageBeep.
    /// </summary>
    public enum BeepType : uint
    {
        /// <summary>
        /// The values are the uint codes that user32 MessageBeep accepts, with 0xFFFFFFFF meaning
        /// the plain speaker beep.
        /// </summary>
        SimpleBeep = 0xFFFFFFFF,
        OK = 0x00,
        IconHand = 0x10,
        IconQuestion = 0x20,
        IconExclamation = 0x30,
        IconAsterisk = 0x40
    }

    public sealed class MyMessageBeep
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool MessageBeep(BeepType beepType);
    }

    public class SpyCenterToActive : IDisposable
    {
        /// <summary>
        /// If the native library or entry point cannot be found, the call throws; the constructor
        /// and Dispose catch this, so the dialog still appears without the bracket.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Dz.ODBCSelector.dll", EntryPoint = "DZSpyCenterToActive", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern void DZSpyCenterToActive(Int32 start);

        public SpyCenterToActive()
        {
            try
            {
                // Pairs with the call with 0 in Dispose, so the object belongs in a using block to
                // keep the two calls balanced.
                DZSpyCenterToActive(1);
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            try
            {
                DZSpyCenterToActive(0);
            }
            catch
            {
            }
        }
    }

    public class OverrideCursor: IDisposable
    {
        /// <summary>
        /// A static field, so only one override is in effect at a time. A nested instance created
        /// while another is active does nothing: its constructor returns early, and its Dispose
        /// returns because it is not s_Instance. For example, with an outer and an inner busy
        /// cursor, only the outer Dispose restores the cursor.
        /// </summary>
        static OverrideCursor s_Instance;
        protected System.Windows.Input.Cursor savedCursor;

        public OverrideCursor(Cursor newCursor)
        {
            if (s_Instance != null) return;
         
                s_Instance = this;
                // Saves the previous override, which may be null when no override was set.
                savedCursor = System.Windows.Input.Mouse.OverrideCursor;
                System.Windows.Input.Mouse.OverrideCursor = newCursor;
        }

        public void Dispose()
        {
            // The instance that took effect restores the saved cursor and lets later instances
            // take effect again.
            if (this != s_Instance) return;
            s_Instance = null;
                System.Windows.Input.Mouse.OverrideCursor = savedCursor;
                savedCursor = System.Windows.Input.Mouse.OverrideCursor;
        }
    }

    public class OverrideBusyCursor : OverrideCursor
    {
        public OverrideBusyCursor()
            : base(System.Windows.Input.Cursors.Wait)
        {
        }

        public OverrideBusyCursor(bool autoDispose)
            : this()
        {
            if (autoDispose)
            {
                // BeginInvoke queues Dispose rather than running it now, so the wait cursor stays
                // until the dispatcher reaches that queued call, after the current synchronous
                // work returns.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => { this.Dispose(); }));
            }
        }
    }

    public static class DependencyObjectExtension
    {
        /// <summary>
        /// Equality is textual: two distinct objects whose properties serialize to the same XAML
        /// compare equal, and a null compareTo gives false.
        /// </summary>
        public static bool XamlEquals(this System.Windows.DependencyObject This, DependencyObject compareTo)
        {
            if (compareTo == null) return false;
            return System.Windows.Markup.XamlWriter.Save(This) == 
                System.Windows.Markup.XamlWriter.Save(compareTo);
        }

        public static DependencyObject Clone(this DependencyObject This)
        {
            try
            {
                // Makes a deep copy by round-tripping through XAML, so only what XamlWriter
                // serializes is copied; any failure returns null.
                return System.Windows.Markup.XamlReader.Parse(
                    System.Windows.Markup.XamlWriter.Save(This)
                    ) as DependencyObject;
            }
            catch
            {
                return null;
            }
        }
    }

    public static class WindowExtension
    {
        /// <summary>
        /// A null owner, or one not hosted in a window, falls back to
        /// Application.Current.MainWindow, and the result is still null if no main window exists.
        /// </summary>
        public static Window GetOwner(System.Windows.DependencyObject owner)
        {
            Window ow = owner == null 
                ? null : System.Windows.Window.GetWindow(owner);
            if (ow == null)
                ow = System.Windows.Application.Current.MainWindow;
            return ow;
        }

        /// <summary>
        /// 为 Window 设置 Owner 并且显示为 新窗口
        /// </summary>
        /// <param name="owner">owner=null 初始化为 Application.Current.MainWindow </param>
        public static bool ShowDialog(this Window win, System.Windows.DependencyObject owner)
        {
            win.Owner = WindowExtension.GetOwner(owner);
            // The dialog takes the owner's icon only when it has none of its own.
            if (win.Owner != null && win.Icon == null && win.Owner.Icon != null)
                win.Icon = win.Owner.Icon;
            // WPF returns a nullable bool; null is treated as false.
            return win.ShowDialog() ?? false;
        }

        /// <summary>
        /// Setting DialogResult is only allowed on a window opened with ShowDialog; WPF throws
        /// otherwise.
        /// </summary>
        public static void EndDialog(this Window win, bool dialogResult)
        {
            win.DialogResult = dialogResult;
            win.Close();
        }

        public static IntPtr GetHandle(this Window window)
        {
            // The handle is IntPtr.Zero until the window's native source has been created.
            return new WindowInteropHelper(window).Handle;
        }
    }

    public static class CommonDialogExtension
    {
        public static bool ShowDialog(this CommonDialog dialog)
        {
            using (SpyCenterToActive spy = new SpyCenterToActive())
            {
                // The owner is always the main window, and a null result counts as false.
                return dialog.ShowDialog(System.Windows.Application.Current.MainWindow) == true;
            }
        }

        public static bool ShowDialog(this CommonDialog dialog, System.Windows.DependencyObject owner)
        {
            using (SpyCenterToActive spy = new SpyCenterToActive())
            {
                Window ow = WindowExtension.GetOwner(owner);
                // With no window found, the dialog is shown without an owner.
                return (ow == null ? dialog.ShowDialog() : dialog.ShowDialog(ow)) == true;
            }
        }

        public static bool ShowCommonDialog(this CommonDialog dialog, System.Windows.DependencyObject owner)
        {
            // Forwards to the owner-taking ShowDialog extension.
            return dialog.ShowDialog(owner);
        }
    }

    /// <summary>
    /// Extension base on FrameworkElements
    /// </summary>
    public static class FrameworkElementExtension
    {
        public static void MoveFocusNext(this FrameworkElement element)
        {
            // Moves focus to the next element in tab order; the success flag from MoveFocus is
            // discarded.
            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public static void MoveFocusPrev(this FrameworkElement element)
        {
            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }

        public static void MoveFocus(this FrameworkElement element, FocusNavigationDirection dir)
        {
            // Calls the instance MoveFocus that takes a TraversalRequest, not this extension, so
            // there is no recursion.
            element.MoveFocus(new TraversalRequest(dir));
        }
    }
}
