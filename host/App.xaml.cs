using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using evritra.mivenor.service.evrirex.flash.UserViewContext;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.flash.UserControls.Windows;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.evrirex.common.ObtainUserConsent;
using evritra.mivenor.service.evrirex.rescue;
using evritra.mivenor.service.evrirex.rescue.Business;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using evritra.mivenor.service.framework.services;
using evritra.mivenor.service.framework.services.Model;

namespace HostExample
{
    /// <summary>
    /// A short example of the host's part, not the real host program: it hands the plug-ins the
    /// dispatcher, its main window, the texts and the phones of the device stand-in, and opens their windows.
    /// </summary>
    public partial class App : Application, IHost, IHostOperationService, IHostNavigation
    {
        private Window mainWindow;
        private Plugin rescue;
        private Window rescueWindow;

        public IntPtr HostMainWindowHandle => new WindowInteropHelper(mainWindow).Handle;

        /// <summary>The rescue plug-in's id, which its view compares before it shows its pickers.</summary>
        public string CurrentPluginID => "8ab04aa975e34f1ca4f9dc3a81374e2c";

        /// <summary>The example has no download panel: the rescue view shows its own progress.</summary>
        public void ShowDownloadPanel()
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            HostProxy.CurrentDispatcher = Dispatcher;
            HostProxy.Host = this;
            HostProxy.HostOperationService = this;
            HostProxy.HostNavigation = this;
            HostProxy.deviceManager = new DeviceManager();
            // The host's sign-in, here a stand-in: the user named in the settings.
            HostProxy.User.user = new UserInfo { UserName = Configurations.GetSetting("HostUserName") };
            try
            {
                HostProxy.deviceManager.Refresh();
            }
            catch (SocketException)
            {
                // No device stand-in running: no phones.
            }

            FlashContext context = FlashContext.SingleInstance;
            context.Host = this;
            context.CurrentDispatcher = Dispatcher;
            context.DeviceManager = HostProxy.deviceManager;
            context.DownloadManager = new DownloadManager();
            context.LanuageService = HostProxy.LanguageService;
            context.PluginCallbackAction = (name, data) =>
            {
                if (name == "MAIN")
                {
                    // Back to the host's main view, where the phone is connected.
                    rescueWindow?.Hide();
                    mainWindow.Activate();
                }
                else if (name == "AUTO_MATCH" && data is AutoMatchResource match)
                    MessageBox.Show(mainWindow, "Matched " + match.resource.ModelName + ": " + match.resource.RomResource?.Name);
            };
            context.TutorialClickAction = name =>
            {
                HelpPromptResponseListModel help = ResourceManager.SingleInstance.GetHelp(name);
                MessageBox.Show(mainWindow, help == null ? "No help for " + name : string.Join(Environment.NewLine, help.Prompts.Select(p => p.Title + ": " + p.Content)));
            };
            context.FrameCallback = (id, data) => MessageBox.Show(mainWindow, "The host would change to the view " + ((System.Collections.Generic.IDictionary<string, object>)data)["Parameter"]);
            Context.Switched += view =>
            {
                if (view == ViewType.MANUAL_SELECT)
                    ShowRescue();
            };

            StackPanel buttons = new StackPanel { Margin = new Thickness(16) };
            mainWindow = new Window { Title = "Host example", Width = 900, Height = 640, Content = buttons };
            AddButton(buttons, "Rescue preparation", () => new RescuePreparation { Owner = mainWindow }.ShowDialog());
            AddButton(buttons, "Rescue", ShowRescue);
            AddButton(buttons, "One-key clone", () => new CloneWindow { Owner = mainWindow }.Show());
            AddButton(buttons, "Backup consent", CheckBackupConsent);
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
        }

        /// <summary>Loads the rescue plug-in once and shows its control in a window of its own.</summary>
        private void ShowRescue()
        {
            if (rescue == null)
            {
                rescue = new Plugin(FlashContext.SingleInstance);
                rescue.Init();
                rescueWindow = new Window { Title = "Rescue", Owner = mainWindow, Width = 1000, Height = 700, Content = rescue.CreateControl() };
                rescueWindow.Closing += (s, e) =>
                {
                    // Kept for the next time; not hidden while a rescue runs.
                    e.Cancel = true;
                    if (!rescue.IsExecuteWork())
                        rescueWindow.Hide();
                };
            }
            rescueWindow.Show();
        }

        /// <summary>Asks the master phone for backup consent and shows what the check answers.</summary>
        private void CheckBackupConsent()
        {
            if (HostProxy.deviceManager.MasterDevice == null)
            {
                MessageBox.Show(mainWindow, "No phone is connected.");
                return;
            }
            new BackupObtainUserConsent().Check(allowed => Dispatcher.Invoke(() => MessageBox.Show(mainWindow, "Backup consent: " + (allowed ? "allowed" : "denied"))));
        }

        private static void AddButton(Panel panel, string text, Action click)
        {
            Button button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 4, 8, 4) };
            button.Click += (s, e) => click();
            panel.Children.Add(button);
        }
    }
}
