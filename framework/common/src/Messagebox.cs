using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using evritra.mivenor.service.framework.smartdevice;

namespace evritra.mivenor.service.evrirex.flash.common
{
    /// <summary>Modal message box on the UI thread; it answers 1 when the first button is clicked, else 0.</summary>
    public class Messagebox : IMessageBox
    {
        public static Messagebox Instance { get; } = new Messagebox();

        public int MessageBox(string title, string content, ButtonStyle style, string[] buttons, string checkText, bool isChecked)
        {
            return Show(title, content, buttons, null);
        }

        public int MessageBox(string title, string content, ButtonStyle style, string[] buttons, ImageSource icon)
        {
            return Show(title, content, buttons, icon);
        }

        public MessageBoxResult MessageBoxOneButton(string title, string content, string buttonText, ImageSource icon)
        {
            return Show(title, content, new[] { buttonText }, icon) == 1 ? MessageBoxResult.OK : MessageBoxResult.None;
        }

        private static int Show(string title, string content, string[] buttons, ImageSource icon)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                int result = 0;
                Window win = new Window { Title = title ?? string.Empty, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                StackPanel panel = new StackPanel { Margin = new Thickness(16) };
                if (icon != null)
                {
                    panel.Children.Add(new Image { Source = icon, MaxHeight = 64 });
                }
                panel.Children.Add(new TextBlock { Text = content, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Margin = new Thickness(6) });
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                for (int i = 0; i < buttons.Length; i++)
                {
                    Button button = new Button { Content = buttons[i], MinWidth = 80, Margin = new Thickness(6) };
                    bool first = i == 0;
                    button.Click += (s, e) => { result = first ? 1 : 0; win.Close(); };
                    row.Children.Add(button);
                }
                panel.Children.Add(row);
                win.Content = panel;
                win.ShowDialog();
                return result;
            });
        }
    }
}
