using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using evritra.mivenor.service.evrirex.flash.UserControls.Windows;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View;
using evritra.mivenor.service.framework.services;

namespace HostExample
{
    /// <summary>
    /// A short example of the host's part, not the real host program: it hands the plug-ins the
    /// dispatcher, its main window, the texts and the phones of the device stand-in, and opens their windows.
    /// </summary>
    public partial class App : Application, IHost
    {
        private Window mainWindow;

        public IntPtr HostMainWindowHandle => new WindowInteropHelper(mainWindow).Handle;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            HostProxy.CurrentDispatcher = Dispatcher;
            HostProxy.Host = this;
            HostProxy.deviceManager = new DeviceManager();
            try
            {
                HostProxy.deviceManager.Refresh();
            }
            catch (SocketException)
            {
                // No device stand-in running: no phones.
            }

            StackPanel buttons = new StackPanel { Margin = new Thickness(16) };
            mainWindow = new Window { Title = "Host example", Width = 900, Height = 640, Content = buttons };
            AddButton(buttons, "Rescue preparation", () => new RescuePreparation { Owner = mainWindow }.ShowDialog());
            AddButton(buttons, "One-key clone", () => new CloneWindow { Owner = mainWindow }.Show());
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        private static void AddButton(Panel panel, string text, Action click)
        {
            Button button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 4, 8, 4) };
            button.Click += (s, e) => click();
            panel.Children.Add(button);
        }
    }
}
