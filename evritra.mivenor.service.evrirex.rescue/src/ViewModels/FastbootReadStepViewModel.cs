/*
 * Reads device info in fastboot mode for the resource-matching step and turns it into a resource
 * request. Run starts the SimpleDetect use case on the current device. ResultMonitor hands data
 * messages to FireData and, when the run is done, unlocks the device and hides the loading
 * indicator. FireData normalizes the baseband value, checks the detected model against the one
 * picked, asks the server which extra parameters that model needs, fills them from the read values
 * and raises a match on the UI thread. A failure or a missing parameter shows a message and resets
 * the model step and the main view instead.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.common.webservices;
using static evritra.mivenor.service.common.webservices.Content.StaticResource;
using evritra.mivenor.service.common.webservices.Services;
using evritra.mivenor.service.framework.lang;
using evritra.mivenor.service.framework.smartdevice;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.Unity;
using evritra.themes.generic.ViewModels;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class FastbootReadStepViewModel : ResourceMatchingStepViewModel
    {
        private UpdateMainViewModel m_mainViewModel;
        private SyncRescueFlashInfo syncRescueFlashInfo;
        /// <summary>
        /// The host step whose model, product and loading controls this class reads and resets.
        /// </summary>
        private ResourceMatchingStepHostViewModel _ResourceMatchingStepViewModel;
        protected evritra.mivenor.service.common.webservices.Services.Services _service = new evritra.mivenor.service.common.webservices.Services.Services();
        public FastbootReadStepViewModel(UpdateMainViewModel mainViewModel, RescueStepViewModel stepViewModel)
        {
            m_mainViewModel = mainViewModel;
            _ResourceMatchingStepViewModel = stepViewModel as ResourceMatchingStepHostViewModel;
            syncRescueFlashInfo = new SyncRescueFlashInfo();
        }
        /// <summary>
        /// Stored by Run and read by ProcessFsgVersion during the same detection.
        /// </summary>
        private string _platform;
        public void Run(string recipe, string platform)
        {
            _platform = platform;
            UseCaseRunner runner = new UseCaseRunner();
            MessageBoxHelper.Instance.Message = Messagebox.Instance;
            runner.Run(UseCase.SimpleDetect, FlashContext.SingleInstance.DeviceManager.CurrentDevice, recipe, null, ResultMonitor, true);
        }

        /// <summary>
        /// Logs every message, then casts content to RecipeMessage for every message type, so other
        /// content types throw here. Returns true in all cases.
        /// </summary>
        private bool ResultMonitor(RecipeMessageType messageType, object content)
        {
            LogHelper.LogInstance.Debug(string.Format("read fastboot messagetype: ${0}, data: {1}", messageType, JsonHelper.SerializeObject2Json(content)));
            RecipeMessage message = (RecipeMessage)content;
            if (RecipeMessageType.Data == messageType)
            {
                FireData(message);
            }
            else if (RecipeMessageType.Done == messageType)
            {
                if (FlashContext.SingleInstance.DeviceManager.CurrentDevice != null)
                    FlashContext.SingleInstance.DeviceManager.CurrentDevice.IsLockedForBusiness = false;
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    _ResourceMatchingStepViewModel.RomLoadingVisibility = System.Windows.Visibility.Collapsed;
                    // A failed run clears the selected model, so the user has to pick again.
                    if (message.OverallResult != Result.SUCCESS)
                        _ResourceMatchingStepViewModel.DeviceModelStepViewModel.ComboBoxSelectedValue = null;
                });
            }
           
            return true;
        }


        private void FireData(RecipeMessage msg)
        {
            try
            {
               
                // Tag must hold the ResourceRequestModel this step fills; a null here or for infos
                // ends in the catch.
                ResourceRequestModel requestParams = this.Tag as ResourceRequestModel;
                SortedList<string, string> infos = msg.Message as SortedList<string, string>;
                // Runs first because it rewrites version-baseband in infos before
                // GetFastBootFlashInfo reads them.
                ProcessFsgVersion(infos);
                RescueDeviceInfoModel rescueinfo = syncRescueFlashInfo.GetFastBootFlashInfo(infos);
                string fp = null;
                bool match10 = false;
                // The fingerprint's third '/'-separated part is split on ':', and the first digit
                // run in the second piece is compared with 10. Example: "a/b/c:11.0/x" gives
                // "c:11.0", then "11.0", then 11, so match10 is true.
                infos.TryGetValue(FlashBusiness.FastbootParamsToValue["fingerPrint"], out fp);
                if (!string.IsNullOrEmpty(fp))
                {
                    string[] arrs = fp.Split('/');
                    if (arrs != null && arrs.Length > 2)
                    {
                        string[] vals = arrs[2].Split(':');
                        if (vals != null && vals.Length > 1)
                        {
                            string val = vals[1]?.Trim();
                            if (!string.IsNullOrEmpty(val))
                            {

                                int num;

                                // With no digits the group is empty, TryParse fails and num stays
                                // 0, so match10 stays false.
                                int.TryParse(Regex.Match(val, "(?<value>\\d+)").Groups["value"].Value, out num);
                                if (num >= 10)
                                {
                                    match10 = true;
                                }
                            }
                        }
                    }
                }

                // A mismatch ends the read here whichever answer the user gives; only a matching
                // model goes on to build the request.
                if (ModelNameCheck(rescueinfo.ModelName))
                    return;
                requestParams.modelName = rescueinfo.ModelName;
                requestParams.imei = rescueinfo.IMEI;
                requestParams.sn = rescueinfo.SN;
                JObject param = new JObject();
                param.Add("modelName", rescueinfo.ModelName);
                // The server lists the extra parameter names this model needs; a failed or
                // unreadable reply throws into the catch.
                JObject rep = JObject.Parse(_service.Request(WebAPI.RESUCE_AUTOMATCH_GETPARAMS_MAPPING, param)?.ToString());
                //添加入参模型需要额外的入参
                Dictionary<string, string> checkModel = new Dictionary<string, string>();
                if (rep != null && param.HasValues)
                {
                    foreach (var v in rep.Value<JArray>("params"))
                    {
                        string valkey = v?.ToString();
                        string val = null;
                        // blurVersion is neither sent nor checked when match10 is true.
                        if (valkey == "blurVersion" && match10)
                            continue;
                        // A server name missing from FastbootParamsToValue throws into the catch;
                        // a key missing from infos leaves val null, which is sent and then
                        // checked.
                        infos.TryGetValue(FlashBusiness.FastbootParamsToValue[valkey], out val);
                        requestParams.AddParameter(valkey, val);
                        // Add throws if two server names map to the same fastboot key; the catch
                        // below then logs it, tells the user and resets the wizard.
                        checkModel.Add(FlashBusiness.FastbootParamsToValue[valkey], val);
                    }
                    // When a value is missing the user is told and the wizard is reset, so no match
                    // is raised.
                    if (!ModelParamsReadCheck(checkModel, match10))
                        return;
                }
                // Raised synchronously on the UI dispatcher with an empty code and the device info
                // as extra data, which the next step passes on.
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    OnConditionMatched(this, new ConditionMatchedEventArgs(requestParams, "", rescueinfo));
                });


            }
            catch (System.Exception ex)
            {
                RescueFlashContext.SingleInstance.Logger.Error("Fastboot read step view model", ex);
                Messagebox.Instance.MessageBoxOneButton(string.Empty, StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_CONDITION_UNMATCHED_EX, "OK", null);
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    _ResourceMatchingStepViewModel.DeviceModelStepViewModel.Reset();
                    m_mainViewModel.ResetToNoStart();
                });
            }
        }

        /// <summary>
        /// Asks SyncRescueFlashInfo to check the read values. On failure it names the missing
        /// parameter if one is reported, or else uses the generic text, shows the message, resets
        /// the model step and the main view, and returns false.
        /// </summary>
        private bool ModelParamsReadCheck(Dictionary<string, string> checkModel, bool more10)
        {
            string unCheckParam = null;
            if (!syncRescueFlashInfo.ModelFastbootParamsReadCheck(checkModel, out unCheckParam))
            {
                string unMatch = StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_CONDITION_UNMATCHED_EX;
                if (unCheckParam != null)
                {
                    unMatch = string.Format("The device missed [{0}]. Please contact after-sales service to rewrite.", unCheckParam);
                }
                Messagebox.Instance.MessageBoxOneButton(string.Empty, unMatch, "OK", null);
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    _ResourceMatchingStepViewModel.DeviceModelStepViewModel.Reset();
                    m_mainViewModel.ResetToNoStart();
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true when the detected model differs from the selected one, so the caller stops.
        /// If the user applies the detected info, the product and model combo boxes are reset to
        /// it; otherwise the model selection is cleared. Returns false only on an exact,
        /// case-sensitive match.
        /// </summary>
        private bool ModelNameCheck(string modelname)
        {
            var model = _ResourceMatchingStepViewModel.DeviceModelStepViewModel.Content as ListBoxItemViewModel;
            if (modelname != model.ItemText)
            {
                string unMatch = string.Format(LangTranslation.Translate(StaticResourceContent.SingleInstance.RESUCE_FASTBOOT_DEVICE_CONFIRM), modelname);
                if (Messagebox.Instance.MessageBoxOneButton(string.Empty, unMatch, "Apply detected info.", null) == MessageBoxResult.OK)
                {
                    _ResourceMatchingStepViewModel.ProductStepViewModel.ResetMarketNameComboBoxValue(modelname);
                    _ResourceMatchingStepViewModel.DeviceModelStepViewModel.ResetModelNameComboBoxValue(_ResourceMatchingStepViewModel.ProductStepViewModel.GetModelNameSet(modelname), modelname);
                    return true;
                }
                HostProxy.CurrentDispatcher?.Invoke(() =>
                {
                    _ResourceMatchingStepViewModel.DeviceModelStepViewModel.ComboBoxSelectedValue = null;
                });
                return true;
            }
            return false;
        }
        /// <summary>
        /// Except on the one platform named in the check, compared ignoring case, a baseband value
        /// containing a space keeps only the text after its first space, written back into infos.
        /// Example: "x 1.2 y" becomes "1.2 y".
        /// </summary>
        private void ProcessFsgVersion(SortedList<string, string> infos)
        {
            string fsg = string.Empty;
            infos.TryGetValue("version-baseband", out fsg);
            if (!"Samsung".Equals(_platform, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(fsg) && fsg.Contains(" "))
            {
                fsg = fsg.Substring(fsg.IndexOf(' ') + 1);
                infos["version-baseband"] = fsg;
            }
        }
    }
}
