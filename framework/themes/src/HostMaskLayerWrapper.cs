using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace evritra.themes.generic.Component
{
    /// <summary>
    /// Dims the host's main window while a dialog or view is shown over it.
    /// </summary>
    public class HostMaskLayerWrapper
    {
        public enum CloseMaskOperation { None, Cancel, CloseAttachedWindow, ButtonClick }

        private readonly Dictionary<FrameworkElement, Window> shownViews = new Dictionary<FrameworkElement, Window>();

        public MaskScope New(Window win, bool showMask, bool centerOwner, WindowStartupLocation locationType, CloseMaskOperation closeMaskOperation)
        {
            Window owner = Application.Current?.MainWindow;
            if (owner != null && owner != win && owner.IsVisible)
            {
                win.Owner = owner;
            }
            win.WindowStartupLocation = locationType;
            return new MaskScope(win, showMask ? owner : null);
        }

        /// <summary>Shows a view over the host window until Close(view).</summary>
        public void Show(FrameworkElement view, CloseMaskOperation closeMaskOperation, bool showMask)
        {
            Window win = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize };
            shownViews[view] = win;
            if (closeMaskOperation == CloseMaskOperation.ButtonClick)
            {
                // A button of the view (its close button) takes the view and its mask away.
                win.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => Close(view)));
            }
            New(win, showMask, true, WindowStartupLocation.CenterOwner, closeMaskOperation).ProcessWithMask(() => win.Show());
        }

        public void Close(FrameworkElement view)
        {
            if (shownViews.TryGetValue(view, out Window win))
            {
                shownViews.Remove(view);
                win.Close();
            }
        }

        public class MaskScope
        {
            private readonly Window win;
            private readonly Window masked;

            public MaskScope(Window win, Window masked)
            {
                this.win = win;
                this.masked = masked;
            }

            /// <summary>Runs the action with the owner dimmed; the mask lifts when the window closes.</summary>
            public void ProcessWithMask(Action action)
            {
                if (masked != null)
                {
                    masked.Opacity = 0.5;
                    win.Closed += (s, e) => masked.Opacity = 1;
                }
                action?.Invoke();
            }
        }
    }
}
