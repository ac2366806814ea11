/*
 * Wraps the native handle of the window showing a WPF visual in a Windows Forms IWin32Window, so
 * WPF windows can be passed where Windows Forms APIs expect an owner.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace MachineManager.Manager
{
    public static class MyWpfExtensions
    {
        class OldWindow : IWin32Window
        {
            readonly System.IntPtr _handle;
            public OldWindow(System.IntPtr handle)
            {
                this._handle = handle;
            }

            #region IWin32Window Members

            System.IntPtr IWin32Window.Handle
            {
                get { return _handle; }
            }

            #endregion
        }

        public static IWin32Window GetIWin32Window(this Visual visual)
        {
            // Only a visual currently hosted in an HwndSource has a handle. Otherwise the cast
            // yields null, and reading Handle on the next line throws NullReferenceException.
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            IWin32Window win = new OldWindow(source.Handle);
            return win;
        }
    }
}
