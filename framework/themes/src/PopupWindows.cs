using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using evritra.themes.generic.ViewModels;

namespace evritra.themes.generic.ViewModels
{
    /// <summary>The answer and the look of an OK/Cancel window.</summary>
    public class OKCancelViewModel : ViewModelBase
    {
        public bool IsOKResult { get; set; }
        public ImageSource TitleIconImageSource { get; set; }
        public double TitleFontSize { get; set; } = 16;
        public Brush TitleForeground { get; set; }
        public double ContentFontSize { get; set; } = 13;
        public Brush ContentForeground { get; set; }
        public Brush CancelButtonBackground { get; set; }
        public Brush CancelButtonMouseOverBackground { get; set; }
        public Brush CancelButtonForeground { get; set; }
        public double CancelButtonTextFontSize { get; set; } = 13;

        public static OKCancelViewModel DefaultValues() => new OKCancelViewModel();
    }
}

namespace evritra.themes.generic.Controls.Windows
{
    public class EvritraWindow : Window
    {
        public EvritraWindow()
        {
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
        }
    }
}

namespace evritra.themes.generic.Controls
{
    public class EvritraPopupWindow : Window
    {
        public PopupWindowModel WindowModel { get; set; }
    }

    /// <summary>Builds a small message window with a text and its buttons.</summary>
    public class PopupWindowModel
    {
        public object ViewModel { get; protected set; }

        /// <summary>The window's template; the plain window look when null.</summary>
        public ControlTemplate ContentControlTemplate { get; set; }

        public T GetViewModel<T>() where T : class => ViewModel as T;

        protected EvritraPopupWindow Build(IntPtr owner, string title, string content, string okText, string cancelText, Action okCallback)
        {
            OKCancelViewModel vm = ViewModel as OKCancelViewModel ?? OKCancelViewModel.DefaultValues();
            ViewModel = vm;
            EvritraPopupWindow win = new EvritraPopupWindow { WindowModel = this, Title = title ?? string.Empty, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, MinWidth = 360, DataContext = vm };
            if (ContentControlTemplate != null)
            {
                win.Template = ContentControlTemplate;
            }
            if (owner != IntPtr.Zero)
            {
                new WindowInteropHelper(win).Owner = owner;
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            Button ok = new Button { Content = okText, MinWidth = 80, Margin = new Thickness(6), IsDefault = true };
            ok.Click += (s, e) => { vm.IsOKResult = true; win.Close(); okCallback?.Invoke(); };
            buttons.Children.Add(ok);
            if (cancelText != null)
            {
                Button cancel = new Button { Content = cancelText, MinWidth = 80, Margin = new Thickness(6), IsCancel = true };
                cancel.Click += (s, e) => win.Close();
                buttons.Children.Add(cancel);
            }
            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(6), FontSize = vm.ContentFontSize, Foreground = vm.ContentForeground ?? Brushes.Black });
            panel.Children.Add(buttons);
            win.Content = panel;
            return win;
        }
    }

    /// <summary>A popup whose view model starts as GetDefaultViewModel gives it.</summary>
    public class OkCancelWindowModel : PopupWindowModel
    {
        public OkCancelWindowModel()
        {
            ViewModel = GetDefaultViewModel();
        }

        protected virtual ViewModelBase GetDefaultViewModel() => OKCancelViewModel.DefaultValues();
    }

    public class OkWindowModel : PopupWindowModel
    {
        public EvritraPopupWindow CreateWindow(IntPtr owner, string title, string content, string okText, Action okCallback = null, bool topmost = false)
        {
            EvritraPopupWindow win = Build(owner, title, content, okText, null, okCallback);
            win.Topmost = topmost;
            return win;
        }

        /// <summary>A notice over the host window that closes by itself after the given seconds, or on OK.</summary>
        public EvritraPopupWindow CreateWindow(string title, string content, string okText, Action okCallback, int closeAfterSeconds)
        {
            EvritraPopupWindow win = Build(IntPtr.Zero, title, content, okText, null, okCallback);
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(closeAfterSeconds) };
            timer.Tick += (s, e) => win.Close();
            win.Loaded += (s, e) => timer.Start();
            win.Closed += (s, e) => timer.Stop();
            return win;
        }
    }

    /// <summary>Asks to proceed; IsOKResult of its OKCancelViewModel tells the answer.</summary>
    public class PrivacyPopWindowModel : PopupWindowModel
    {
        public EvritraPopupWindow CreateWindow(IntPtr owner, string title, string content, string okText)
        {
            return Build(owner, title, content, okText, "Cancel", null);
        }
    }
}
