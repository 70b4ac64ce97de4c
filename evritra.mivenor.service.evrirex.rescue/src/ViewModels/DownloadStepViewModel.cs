/*
 * Drives the last rescue step, which fetches the matched ROM, tool and country-code files and
 * hands the resources on once they are ready. PrevStepMatchedHandler takes the previous step's
 * match, stores the resources through LoadDatas and shows the panel. A worker task then checks
 * whether every file is already present: if so it raises the match at once, otherwise it enables
 * the download button. A click queues all files with DownloadResourcesManager, whose status
 * callback moves the button through the SetTo states and raises the match on success. Initialize
 * must run before anything else, since every state setter uses the button view model it builds.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.framework.services.Download;
using evritra.mivenor.service.framework.download.DownloadUnity;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.themes.generic.Command;
using evritra.themes.generic.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class DownloadStepViewModel : RescueStepViewModel
    {
        /// <summary>
        /// Receives each ErrorText value as TipsInfo, so every error-text change also shows on the
        /// main view.
        /// </summary>
        private UpdateMainViewModel m_mainViewModel;
        private ImageSource _iconImageSource;
        private DownloadButtonViewModel _downloadButtonViewModel;
        private string _targetImageName = string.Empty;
        private string _targetImageSize = string.Empty;
        private bool _IsReadly  = false;
        private object extraData;


        private string _ErrorText = string.Empty;


        /// <summary>
        /// Parameters of the manual match: rebuilt from the previous step's mappings on each match,
        /// then given a FileUrl entry when a ROM is queued; RecordManualMatchData saves it to disk.
        /// </summary>
        private Dictionary<string, string> _ManualSelectedDic = new Dictionary<string, string>();
        /// <summary>
        /// Like extraData, copied from the previous step's match and passed unchanged into each
        /// ConditionMatchedEventArgs this step raises.
        /// </summary>
        private string code = "";
        public DownloadStepViewModel(UpdateMainViewModel mainViewModel)
        {
            m_mainViewModel = mainViewModel;
        }

        /// <summary>
        /// Sets the layout that stays hidden until a match arrives, builds the download button with
        /// its six state brushes, and subscribes to the shared download manager; each call adds one
        /// more subscription.
        /// </summary>
        public void Initialize()
        {
            NextStepIconVisiblity = Visibility.Hidden;
            TipsTitle = string.Empty;
            IsLastStep = true;
            RootContainerVisiblity = Visibility.Collapsed;

            ImageBrush imgbrush = new ImageBrush(RescueComponentResources.SingleInstance.GetResource("vectorRomDownloadButton") as ImageSource);
            imgbrush.Stretch = Stretch.None;
            DownloadButtonViewModel = new DownloadButtonViewModel
            {
                ClickCommand = new ReplayCommand(DownloadButtonClickCommandHandler),


                TopBackgroundBrush = new ImageBrush(evritra.themes.generic.ComponentResources.SingleInstance.GetResource("drawingImage_downloadTopNormal") as ImageSource) { Stretch = Stretch.None },
                TopMouseOverBackgroundBrush = new ImageBrush(evritra.themes.generic.ComponentResources.SingleInstance.GetResource("drawingImage_downloadTopMouseOver") as ImageSource) { Stretch = Stretch.None },
                TopDisabledBackgroundBrush = new ImageBrush(evritra.themes.generic.ComponentResources.SingleInstance.GetResource("drawingImage_downloadDisableTopNormal") as ImageSource) { Stretch = Stretch.None },


                BottomBackgroundBrush = new ImageBrush(evritra.themes.generic.ComponentResources.SingleInstance.GetResource("drawingImage_downloadBottomNormal") as ImageSource) { Stretch = Stretch.None },
                BottomMouseOverBackgroundBrush = new ImageBrush(evritra.themes.generic.ComponentResources.SingleInstance.GetResource("drawingImage_downloadBottomMouseOver") as ImageSource) { Stretch = Stretch.None },
                BottomDisabledBackgroundBrush = new ImageBrush(evritra.themes.generic.ComponentResources.SingleInstance.GetResource("drawingImage_downloadDisableBottomNormal") as ImageSource) { Stretch = Stretch.None }
            };
            DownloadCommand = new RelayCommand(DownloadCommandHandler);
            // The PrepareFlashingResources callback has no UnzipFailed case, so this event is what
            // turns an unzip failure into the failed state.
            FlashContext.SingleInstance.DownloadManager.DownloadStatusChanged += DownloadManager_DownloadStatusChanged;
        }

        private void DownloadManager_DownloadStatusChanged(object sender, RemoteDownloadStatusEventArgs e)
        {
            // Events for other files, and any event while no ROM is loaded, are ignored; matching
            // is on the exact ROM URI.
            if (Resources == null || Resources.RomResource == null || Resources.RomResource.URI != e.FileUrl)
                return;
            if (e.Status == DownloadStatus.UnzipFailed)
            {
                SetToDownloadFail();
            }
        }

        #region  Properties
        public string TargetImageName
        {
            get { return _targetImageName; }
            set
            {
                _targetImageName = value;
                OnPropertyChanged("TargetImageName");
            }
        }

        public string TargetImageSize
        {
            get { return _targetImageSize; }
            set
            {
                _targetImageSize = value;
                OnPropertyChanged("TargetImageSize");
            }
        }

        public ImageSource IconImageSource
        {
            get { return _iconImageSource; }
            set
            {
                if (_iconImageSource == value)
                {
                    return;
                }
                _iconImageSource = value;
                OnPropertyChanged("IconImageSource");
            }
        }

        public DownloadButtonViewModel DownloadButtonViewModel
        {
            get { return _downloadButtonViewModel; }
            set
            {
                if (_downloadButtonViewModel == value)
                {
                    return;
                }
                _downloadButtonViewModel = value;
                OnPropertyChanged("DownloadButtonViewModel");
            }
        }


        /// <summary>
        /// Mirrors each value into the main view's TipsInfo before notifying, so clearing it here
        /// also clears the main tip.
        /// </summary>
        public string ErrorText
        {
            get { return _ErrorText; }
            set
            {
                _ErrorText = value;
                m_mainViewModel.TipsInfo = _ErrorText;
                OnPropertyChanged("ErrorText");
            }
        }
        #endregion

        /// <summary>
        /// Bound flag that is false while PrevStepMatchedHandler's worker task checks the files and
        /// true again once it ends, whatever the result; it is set through SetIsReadly.
        /// </summary>
        public bool IsReadly
        {
            get { return _IsReadly; }
            set
            {
                if (_IsReadly == value)
                {
                    return;
                }
                _IsReadly = value;
                OnPropertyChanged("IsReadly");
            }
        }

        #region Event Handlers

        /// <summary>
        /// Shows the host download panel on every click, then returns if a download is running, so
        /// repeated clicks only reopen the panel.
        /// </summary>
        private void DownloadButtonClickCommandHandler(object parameter)
        {
            if (Resources == null)
                return;

            HostProxy.HostOperationService.ShowDownloadPanel();


            if (DownloadButtonViewModel.IsDownloading)
                return;
            LogHelper.LogInstance.Debug("resuce resource downloa begin");

            // Set before the list is built so that IsDownloading is already true for any click
            // that follows.
            SetToDownloading();
            var resourceModels = FoundAllFiles();
            var models = new List<DownloadInfo>();
            foreach (ResourceModel model in resourceModels)
            {
                // Only the ROM entry is flagged IsManualMatch.
                DownloadInfo info = new DownloadInfo()
                {
                    DownloadUrl = model.URI,
                    MD5 = model.MD5,
                    FileType = model.Type,
                    UnZip = model.UnZip,
                    IsManualMatch = model.Type == "ROM"
                };
                models.Add(info);
                // FileUrl is overwritten for each ROM queued, and the dictionary is saved after
                // each one.
                if (model.Type == "ROM")
                {
                    if (!_ManualSelectedDic.ContainsKey("FileUrl"))
                        _ManualSelectedDic.Add("FileUrl", info.FileUrl);
                    else
                        _ManualSelectedDic["FileUrl"] = info.FileUrl;
                    RecordManualMatchData(_ManualSelectedDic);
                }
            }




            // The callback filters on model name, so a status for another model, or any status
            // after a reset cleared Resources, changes nothing here.
            DownloadResourcesManager.SingleInstance.PrepareFlashingResources(Resources.ModelName, models, (modelname, status) =>
            {
                if (Resources == null)
                    return;
                if (modelname != Resources.ModelName)
                    return;
                switch (status)
                {
                    case DownloadStatus.Downloading:
                        SetToDownloading();
                        break;
                    case DownloadStatus.Pause:
                        SetToDownloadPause();
                        break;
                    case DownloadStatus.Error:
                    case DownloadStatus.WaitRedownload:
                        SetToDownloadFail();
                        break;
                    // Unzipping counts as success, so the next step can start before unzip ends; a
                    // later UnzipFailed event still drives the failed state through
                    // DownloadManager_DownloadStatusChanged.
                    case DownloadStatus.Unzipping:
                    case DownloadStatus.Success:
                        {
                            SetToDownloadSuccess();
                            if (Resources != null && Resources.RomResource != null)
                            {
                                // The match is raised synchronously on the UI dispatcher, since
                                // the callback may run on another thread.
                                FlashContext.SingleInstance.CurrentDispatcher.Invoke(new Action(() =>
                                {
                                    OnConditionMatched(this, new ConditionMatchedEventArgs(Resources, code, extraData));
                                }));
                            }
                        }
                        break;
                    // MD5 checking, and any status not listed, leave the button as it is.
                    case DownloadStatus.CheckMd5File:
                        break;
                }
            });


        }
        /// <summary>
        /// Loads the saved list of match dictionaries, appends dic unless a saved entry already
        /// holds its FileUrl among any of its values, and writes the whole list back. Example: a
        /// saved entry with FileUrl u plus a new dic with FileUrl u leaves the file unchanged. The
        /// only caller sets FileUrl before calling, so the indexer finds it.
        /// </summary>
        private void RecordManualMatchData(Dictionary<string, string> dic)
        {

            var list = JsonHelper.DeserializeJson2ListFromFile<Dictionary<string, string>>(Configurations.DownloadedMatchPath);

            if (list == null)
            {
                list = new List<Dictionary<string, string>>();
                list.Add(dic);
            }
            else
            {
                if (list.FindIndex(n => n.Values.Contains(dic["FileUrl"])) < 0)
                    list.Add(dic);
            }

            JsonHelper.SerializeObject2File(Configurations.DownloadedMatchPath, list);

        }
        #endregion

        #region Private Mehtods

        /// <summary>
        /// Set by LoadDatas and cleared by Reset and OnConditionUnMatched; the callbacks check it
        /// for null because they can outlive a reset.
        /// </summary>
        private ResourceResponseModel Resources { get; set; }

        /// <summary>
        /// Collects the ROM, tool and country-code resources in that order, skipping null ones; the
        /// icon is left out and is handled by SetDeviceIcon. The list is empty when Resources is
        /// null.
        /// </summary>
        private List<ResourceModel> FoundAllFiles()
        {
            var list = new List<ResourceModel>();
            if (Resources != null)
            {
                if (Resources.RomResource != null)
                    list.Add(Resources.RomResource);
                if (Resources.ToolResource != null)
                    list.Add(Resources.ToolResource);
                if (Resources.CountryCode != null)
                    list.Add(Resources.CountryCode);
            }
            return list;
        }
        #endregion

        /// <summary>
        /// Takes the previous step's match: stores its code, extra data and resources, shows the
        /// panel, then checks readiness off the UI thread while the icon is set on the calling
        /// thread.
        /// </summary>
        protected override void PrevStepMatchedHandler(object sender, ConditionMatchedEventArgs e)
        {

            base.PrevStepMatchedHandler(sender, e);
            code = e.code;
            extraData = e.extraData;
            LoadDatas(e.Content);
            // Show looks at the resources LoadDatas has just set.
            Show();
            UpdateMainViewModel.CloseLoadingWindow();




            Task.Factory.StartNew(() =>
            {
                try
                {
                    // IsReadly goes false before the check and back to true in finally, even if
                    // the check throws.
                    SetIsReadly(false);
                    List<string> urls = FoundAllFiles().Select(n =>
                    {
                        return n.URI;
                    }).ToList();



                    // When this is true and a ROM exists, the step finishes without a download.
                    bool readly = DownloadResourcesManager.SingleInstance.ResourceReadly(urls);

                    var pre = sender as ResourceMatchingStepHostViewModel;


                    // Base parameters win on key clashes: base {a:1} and resource {a:2, b:3} give
                    // {a:1, b:3}.
                    _ManualSelectedDic = new Dictionary<string, string>(pre.BaseResourceParams.ParamsMapping);
                    foreach (var v in pre.ResourceParams.ParamsMapping)
                    {
                        if (!_ManualSelectedDic.ContainsKey(v.Key))
                            _ManualSelectedDic.Add(v.Key, v.Value);
                    }



                    // Resources is checked again here because a reset may have cleared it while
                    // the task ran.
                    HostProxy.CurrentDispatcher?.Invoke(() =>
                    {
                        if (Resources == null)
                            return;
                        if (readly)
                        {
                            if (Resources?.RomResource != null)
                            {
                                SetToDownloadSuccess();
                                OnConditionMatched(this, new ConditionMatchedEventArgs(Resources, code, extraData));
                                return;
                            }
                        }
                        // Reached when files are missing or no ROM exists, so the user must start
                        // the download.
                        DownloadButtonViewModel.Visibility = Visibility.Visible;
                        DownloadButtonViewModel.IsEnabled = true;
                    });
                }
                finally
                {
                    SetIsReadly(true);
                }
            });

            // Runs without waiting for the task and reads Resources.IconResource directly, so
            // LoadDatas must have set Resources.
            SetDeviceIcon();
        }


        /// <summary>
        /// Marshals IsReadly onto the host dispatcher; with no dispatcher the value is not set.
        /// </summary>
        private void SetIsReadly(bool readly)
        {
            HostProxy.CurrentDispatcher?.Invoke(() =>
            {
                IsReadly = readly;
            });
        }

        /// <summary>
        /// Loads the icon from its downloaded path if the file exists; otherwise downloads it and
        /// loads it on the UI thread on success, while other statuses leave the icon unchanged.
        /// </summary>
        private void SetDeviceIcon()
        {
            if (Resources.IconResource == null)
            {
                IconImageSource = null;
                return;
            }
            var iconpath = RescueFlashContext.SingleInstance.DownloadManager.DownloadService.GetFilePath(Resources.IconResource.URI);
            if (GlobalFun.Exists(iconpath))
            {
                IconImageSource = ConvertIconPath2ImageSource(iconpath);
            }
            else
            {
                var downloadinfo = new DownloadInfo()
                {
                    DownloadUrl = Resources.IconResource.URI,
                    MD5 = Resources.IconResource.MD5,
                    FileType = Resources.IconResource.Type,
                };
                DownloadResourcesManager.SingleInstance.DownloadIcon(downloadinfo, (modelname, status) =>
                {
                    if (status == DownloadStatus.Success)
                    {
                        FlashContext.SingleInstance.CurrentDispatcher.BeginInvoke(new Action(() =>
                        {
                            // The path is read again because Resources may point to another device
                            // by the time the download ends, or be gone after a reset.
                            if (Resources?.IconResource == null)
                                return;
                            iconpath = RescueFlashContext.SingleInstance.DownloadManager.DownloadService.GetFilePath(Resources.IconResource.URI);
                            IconImageSource = ConvertIconPath2ImageSource(iconpath);
                        }));
                    }
                });
            }
        }
        /// <summary>
        /// A path ending in .xaml, in any letter case, is parsed as XAML and kept only if its root
        /// is an ImageSource. Any other path becomes a BitmapImage, whose Uri needs an absolute
        /// path. Any exception gives null, so a bad icon shows nothing rather than failing.
        /// </summary>
        private ImageSource ConvertIconPath2ImageSource(string iconPath)
        {
            ImageSource result = null;
            try
            {
                string extension = System.IO.Path.GetExtension(iconPath)?.TrimStart('.');
                if (string.Compare("xaml", extension, true) == 0)
                {
                    result = System.Windows.Markup.XamlReader.Parse(System.IO.File.ReadAllText(iconPath)) as ImageSource;
                }
                else
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = new Uri(iconPath);
                    bitmap.EndInit();
                    result = bitmap;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Stores the resources and fills name and size from the ROM; with no ROM, the previous
        /// name and size stay. The size goes through ConvertLong2String with the one-decimal "F1"
        /// format.
        /// </summary>
        public void LoadDatas(object parameter)
        {
            var res = parameter as ResourceResponseModel;
            Resources = res;
            if (res.RomResource != null)
            {
                TargetImageName = res.RomResource.Name;
                string romSize = GlobalFun.ConvertLong2String(DownloadResourcesManager.SingleInstance.GetFileSize(res.RomResource.URI), "F1");
                TargetImageSize = romSize;
            }
        }

        /// <summary>
        /// Clears the displayed ROM data and the resources, and disables the button without
        /// changing its visibility.
        /// </summary>
        protected override void OnConditionUnMatched(object sender, EventArgs e)
        {
            base.OnConditionUnMatched(sender, e);
            TargetImageName = string.Empty;
            TargetImageSize = string.Empty;
            Resources = null;
            SetToDownloadNoStar();
        }

        private void SetToDownloadNoStar()
        {
            DownloadButtonViewModel.IsDownloading = false;
            DownloadButtonViewModel.IsEnabled = false;
            ErrorText = string.Empty;
        }

        private void SetToDownloading()
        {
            DownloadButtonViewModel.IsDownloading = true;
            DownloadButtonViewModel.IsEnabled = false;
            ErrorText = string.Empty;
        }

        /// <summary>
        /// The only SetTo method that hides the button, since nothing is left to download.
        /// </summary>
        private void SetToDownloadSuccess()
        {
            DownloadButtonViewModel.Visibility = Visibility.Collapsed;
            DownloadButtonViewModel.IsDownloading = false;
            DownloadButtonViewModel.IsEnabled = false;
            ErrorText = string.Empty;

        }

        /// <summary>
        /// Unlike the fail state, leaves ErrorText and the step's match state untouched.
        /// </summary>
        private void SetToDownloadPause()
        {
            DownloadButtonViewModel.Visibility = Visibility.Visible;
            DownloadButtonViewModel.IsDownloading = false;
            DownloadButtonViewModel.IsEnabled = true;
        }

        /// <summary>
        /// Calls the base OnConditionUnMatched, not this class's override, so Resources and the
        /// shown ROM name and size remain and a click can retry the download.
        /// </summary>
        private void SetToDownloadFail()
        {
            DownloadButtonViewModel.Visibility = Visibility.Visible;
            DownloadButtonViewModel.IsDownloading = false;
            DownloadButtonViewModel.IsEnabled = true;
            ErrorText = "Download failed";
            base.OnConditionUnMatched(this, null);
        }
        #region Implement Base Interface

        /// <summary>
        /// The panel is visible only when resources with a ROM are loaded.
        /// </summary>
        public override void Show()
        {
            if (Resources != null && Resources.RomResource != null)
                RootContainerVisiblity = Visibility.Visible;
            else
                RootContainerVisiblity = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides the panel and drops the resources; the button state and the ROM name and size stay
        /// until OnConditionUnMatched runs.
        /// </summary>
        public override void Reset()
        {
            Resources = null;
            RootContainerVisiblity = Visibility.Collapsed;
        }

        #endregion

        public RelayCommand DownloadCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Lets DownloadCommand share the click handler, which ignores its parameter.
        /// </summary>
        private void DownloadCommandHandler()
        {
            DownloadButtonClickCommandHandler(null);
        }


    }
}
