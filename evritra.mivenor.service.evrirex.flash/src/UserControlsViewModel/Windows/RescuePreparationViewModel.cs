/*
 * Serves as the one shared view model for the rescue preparation window. A tab index and a
 * sub-index drive sets of visibility flags in which at most one flag is visible. CheckDevices
 * recomputes a device-presence flag from the host's device manager. A background web request fills
 * the market-name list, and picking an entry shows either the success panel or the failed panel
 * from its readSupport flag. Closing resets the device flag and the tab index to the values the
 * constructor leaves, and OK closes the window before switching the view context to manual
 * selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.common.webservices.Content;
using evritra.mivenor.service.common.webservices.Services;
using evritra.mivenor.service.framework.services.Device;
using evritra.mivenor.service.evrirex.flash.UserViewContext;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.themes.generic.Command;
using evritra.themes.generic.ViewModels;
using Newtonsoft.Json;

namespace evritra.mivenor.service.evrirex.flash.UserControlsViewModel.Windows
{
    public class RescuePreparationViewModel : ViewModelBase
    {
        private static RescuePreparationViewModel instance = null;

        public static RescuePreparationViewModel Instance
        {
            get
            {
                // This is a double-checked lock. The outer test skips the lock once the instance
                // exists, and the inner test under locker stops two threads that both passed the
                // outer test from each building an instance.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                            instance = new RescuePreparationViewModel();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Assigning SelectedIndex through its setter shows the fastboot tab and collapses the
        /// other two. Index 0 does not build UsbDebugList. Datas starts as an empty collection, so
        /// bindings have a non-null source until the background load replaces it.
        /// </summary>
        public RescuePreparationViewModel()
        {
            this.CloseCommand = new ReplayCommand(this.CloseCommandHandler);
            this.OkCommand = new ReplayCommand(this.OKCommandHandler);
            this.SelectionChangedCommand = new ReplayCommand(this.SelectionChangedCommandHandler);
            // Keys 0 to 2 match the SelectedIndex values that the setter maps to the three tab
            // visibility flags.
            Dictionary<int, object> tabs = new Dictionary<int, object>();
            tabs.Add(0, Application.Current.Resources["rescue0010"]);
            tabs.Add(1, Application.Current.Resources["rescue0011"]);
            tabs.Add(2, Application.Current.Resources["rescue0012"]);
            this.TabList = tabs;

            this.SelectedIndex = 0;


            Datas = new ObservableCollection<FastbootModeMaketName>();

            // The request starts here and returns at once; its result arrives later on a worker
            // task.
            LoadFastbootModeDatas();
        }

        /// <summary>
        /// 检查是否有执行操作的设备
        /// </summary>
        public void CheckDevices()
        {
            // A master device takes precedence over the list. With no master, any connected device
            // is enough, so no master and two connected devices gives Visible. A null or empty
            // list gives Collapsed.
            DeviceEx masterDevice = HostProxy.deviceManager.MasterDevice;
            IList<DeviceEx> deviceList = HostProxy.deviceManager.ConntectedDevices;
            if (masterDevice != null)
            {
                // A master device counts only when its connect type is not BACK_HOME and its soft
                // status is not HOST_NOT_FIND_DEVICE; if either condition fails, the flag
                // collapses even when other devices are connected.
                if (masterDevice.ConnectType != ConnectType.BACK_HOME && masterDevice.SoftStatus != DeviceSoftStateEx.HOST_NOT_FIND_DEVICE)
                {
                    // The flag is set through the property rather than the field, so change
                    // notification is raised.
                    this.matchVisibility = Visibility.Visible;
                }
                else
                {
                    this.matchVisibility = Visibility.Collapsed;
                }
            }
            else if (deviceList != null && deviceList.Count > 0)
            {
                this.matchVisibility = Visibility.Visible;
            }
            else
            {
                this.matchVisibility = Visibility.Collapsed;
            }
        }

        protected Services _service = new Services();
        
        private void LoadFastbootModeDatas()
        {
          // The request runs on a task, so the constructor, and the window that first touches
          // Instance, does not wait for the web service.
          Task.Factory.StartNew(() =>
            {
                try
                {
                    var answer = _service.Request(StaticResource.WebAPI.RESUCE_CHECK_SUPPORT_FASTBOOT_MODE, null);

                    // A null answer is passed on as a null string rather than being converted.
                    List<FastbootModeMaketName> fastbootModeMarketNames = JsonHelper.DeserializeJson2List<FastbootModeMaketName>(answer == null ? null : answer.ToString());

                    // A null or empty result leaves the current Datas untouched, so an earlier
                    // list survives a later empty answer.
                    if (fastbootModeMarketNames != null && fastbootModeMarketNames.Count > 0)
                    {
                        // The whole collection is replaced inside the dispatcher call rather than
                        // items being added from the worker task, so the Datas change notification
                        // comes from that dispatcher.
                        HostProxy.CurrentDispatcher.Invoke(() =>
                        {
                            Datas = new ObservableCollection<FastbootModeMaketName>(fastbootModeMarketNames);
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and swallowed inside the task. Datas keeps whatever it
                    // held, and nothing reaches the caller.
                    LogHelper.LogInstance.Error("Load fastboot mode datas failed:" + ex.ToString());
                }
            });
        }



        private void SearchCommandHandler(object data)
        {
            if (data == null)
            {
                return;
            }
            string index = data.ToString();
        }

        /// <summary>
        /// The state is reset before the type check, so even a non-Window argument resets the
        /// device flag and the tab index. Only a Window argument is closed.
        /// </summary>
        public void CloseCommandHandler(object data)
        {
            Window window = data as Window;
            //重置数据
            this.matchVisibility = Visibility.Collapsed;
            this.SelectedIndex = 0;
            if (window == null)
            {
                return;
            }
            window.Close();
        }

        private void OKCommandHandler(object data)
        {
            // The window closes and the state resets before the view context switches to manual
            // selection.
            this.CloseCommandHandler(data);
            Context.Switch(ViewType.MANUAL_SELECT);
        }

        private void SelectChangedCommandHandler(object data)
        {
        }



        private void SelectionChangedCommandHandler(object data)
        {
            // A null selection is ignored and leaves both result panels as they were.
            if (data == null)
            {
                return;
            }

            FastbootModeMaketName selectedValue = data as FastbootModeMaketName;
            // The two flags are always set to opposite values, so exactly one panel shows. For
            // example, readSupport false makes visibileFailed Visible and visibileSuccess
            // Collapsed.
            this.visibileSuccess = selectedValue.readSupport ? Visibility.Visible : Visibility.Collapsed;
            this.visibileFailed = !selectedValue.readSupport ? Visibility.Visible : Visibility.Collapsed;
        }

        public ReplayCommand SearchCommand
        {
            get;
            private set;
        }

        public ReplayCommand CloseCommand
        {
            get;
            private set;
        }

        public ReplayCommand SelectChangedCommand
        {
            get;
            private set;
        }

        public ReplayCommand SelectionChangedCommand
        {
            get;
            private set;
        }

        public ReplayCommand OkCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// The panel starts collapsed, so neither result panel shows until an entry is selected.
        /// </summary>
        private Visibility m_visibileSuccess = Visibility.Collapsed;

        public Visibility visibileSuccess
        {
            get
            {
                return m_visibileSuccess;
            }
            set
            {
                this.m_visibileSuccess = value;
                this.OnPropertyChanged("visibileSuccess");
            }
        }

        private Visibility m_visibileFailed = Visibility.Collapsed;

        public Visibility visibileFailed
        {
            get
            {
                return m_visibileFailed;
            }
            set
            {
                this.m_visibileFailed = value;
                this.OnPropertyChanged("visibileFailed");
            }
        }


        private Visibility m_matchVisibility = Visibility.Collapsed;

        public Visibility matchVisibility
        {
            get { return m_matchVisibility; }
            set
            {
                this.m_matchVisibility = value;
                this.OnPropertyChanged("matchVisibility");
            }
        }

        private Dictionary<int, object> m_tabList;

        public Dictionary<int, object> TabList
        {
            get
            {
                return m_tabList;
            }
            set
            {
                this.m_tabList = value;
                this.OnPropertyChanged("TabList");
            }
        }

        private List<object> m_usbDebugList;

        public List<object> UsbDebugList
        {
            get
            {
                return m_usbDebugList;
            }
            set
            {
                this.m_usbDebugList = value;
                OnPropertyChanged("UsbDebugList");
            }
        }

        /// <summary>
        /// The index starts at -1, which collapses every tab, until the constructor sets it to 0.
        /// </summary>
        private int m_selectedIndex = -1;

        public int SelectedIndex
        {
            get
            {
                return m_selectedIndex;
            }
            set
            {
                this.m_selectedIndex = value;
                // Only values 0, 1 and 2 make a tab visible; any other value collapses all three.
                this.fastbootModeTabVisibily = value == 0 ? Visibility.Visible : Visibility.Collapsed;
                this.usbDebuggingTabVisibily = value == 1 ? Visibility.Visible : Visibility.Collapsed;
                this.powerOffTabVisibily = value == 2 ? Visibility.Visible : Visibility.Collapsed;
                // The sub-tab list is built only the first time tab 1 is selected. Later visits
                // keep both the list and the sub-index chosen earlier, because the list is no
                // longer null.
                if (value == 1 && this.UsbDebugList == null)
                {
                    List<object> usbDebugList = new List<object>();
                    usbDebugList.Add(Application.Current.Resources["rescue0016"]);
                    usbDebugList.Add(Application.Current.Resources["rescue0015"]);
                    usbDebugList.Add(Application.Current.Resources["rescue0018"]);
                    this.UsbDebugList = usbDebugList;
                    this.UsbDebugSelectedIndex = 0;
                }
                // The notification is raised after the dependent flags and the list are updated.
                OnPropertyChanged("SelectedIndex");
            }
        }

        private int m_usbDebugSelectedIndex = -1;

        public int UsbDebugSelectedIndex
        {
            get
            {
                return m_usbDebugSelectedIndex;
            }
            set
            {
                this.m_usbDebugSelectedIndex = value;
                // The mapping mirrors SelectedIndex: 0 shows the android7 panel, 1 shows android8,
                // 2 shows android10, and any other value collapses all three.
                this.android7Visibility = value == 0 ? Visibility.Visible : Visibility.Collapsed;
                this.android8Visibility = value == 1 ? Visibility.Visible : Visibility.Collapsed;
                this.android10Visibility = value == 2 ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("UsbDebugSelectedIndex");
            }
        }

        private Visibility m_fastbootModeTabVisibily = Visibility.Collapsed;

        public Visibility fastbootModeTabVisibily
        {
            get
            {
                return m_fastbootModeTabVisibily;
            }
            set
            {
                this.m_fastbootModeTabVisibily = value;
                OnPropertyChanged("fastbootModeTabVisibily");
            }
        }

        private Visibility m_usbDebuggingTabVisibily = Visibility.Collapsed;

        public Visibility usbDebuggingTabVisibily
        {
            get
            {
                return m_usbDebuggingTabVisibily;
            }
            set
            {
                this.m_usbDebuggingTabVisibily = value;
                OnPropertyChanged("usbDebuggingTabVisibily");
            }
        }

        private Visibility m_powerOffTabVisibily = Visibility.Collapsed;

        public Visibility powerOffTabVisibily
        {
            get
            {
                return m_powerOffTabVisibily;
            }
            set
            {
                this.m_powerOffTabVisibily = value;
                OnPropertyChanged("powerOffTabVisibily");
            }
        }

        private Visibility m_android10Visibility = Visibility.Collapsed;

        public Visibility android10Visibility
        {
            get
            {
                return m_android10Visibility;
            }
            set
            {
                this.m_android10Visibility = value;
                OnPropertyChanged("android10Visibility");
            }
        }

        private Visibility m_android8Visibility = Visibility.Collapsed;

        public Visibility android8Visibility
        {
            get
            {
                return m_android8Visibility;
            }
            set
            {
                this.m_android8Visibility = value;
                OnPropertyChanged("android8Visibility");
            }
        }

        private Visibility m_android7Visibility = Visibility.Collapsed;

        public Visibility android7Visibility
        {
            get
            {
                return m_android7Visibility;
            }
            set
            {
                this.m_android7Visibility = value;
                OnPropertyChanged("android7Visibility");
            }
        }

        private ObservableCollection<FastbootModeMaketName> _datas;
        public ObservableCollection<FastbootModeMaketName> Datas
        {
            get { return _datas; }
            set
            {
                _datas = value;
                OnPropertyChanged("Datas");
            }
        }

        /// <summary>
        /// The resource is read once, when the instance is constructed.
        /// </summary>
        private object m_comboBoxWatermark = Application.Current.Resources["rescue0008"];

        public object ComboBoxWatermark
        {
            get
            {
                // Each read translates the resource's string form when the language service asks
                // for it; otherwise the raw resource object is returned.
                if (HostProxy.LanguageService.IsNeedTranslate())
                {
                    return HostProxy.LanguageService.Translate(m_comboBoxWatermark.ToString());
                }
                return m_comboBoxWatermark;
            }
        }

        /// <summary>
        /// This static lock object guards lazy creation in Instance.
        /// </summary>
        public static object locker = new object();

        private object _ComboBoxSelectedValue;
        public object ComboBoxSelectedValue
        {
            get { return _ComboBoxSelectedValue; }
            set
            {
                _ComboBoxSelectedValue = value;
                OnPropertyChanged("ComboBoxSelectedValue");
            }
        }
    }

    /// <summary>
    /// Each entry comes from the list deserialized from the web answer, and readSupport picks which
    /// result panel SelectionChangedCommandHandler shows.
    /// </summary>
    public class FastbootModeMaketName
    {
        public string marketName { get; set; }

        public bool readSupport { get; set; }

    }
}
