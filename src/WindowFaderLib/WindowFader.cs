using System;
using System.Windows;

namespace MachineManager.WindowFaderLib
{
    /// <summary>
    /// Dims a window's content while another window is over it. Apply may be called again after
    /// Dispose.
    /// </summary>
    public class WindowFader : IDisposable
    {
        private const double FadedOpacity = 0.5;

        private UIElement content;
        private double opacity;

        public void Apply(Window window)
        {
            Dispose();
            content = window?.Content as UIElement;
            if (content == null) return;

            opacity = content.Opacity;
            content.Opacity = FadedOpacity;
        }

        public void Dispose()
        {
            if (content == null) return;

            content.Opacity = opacity;
            content = null;
        }
    }
}
