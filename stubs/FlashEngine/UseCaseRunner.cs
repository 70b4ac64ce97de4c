// Stand-in for the flashing engine, not the real one: it does not flash. It reads the phone's
// fastboot variables and the flash result from the device stand-in (stubs/device.py), walks the
// recipe's steps that the web service serves, and reports them to the caller's monitor.
// Given no phone, it finds the first one in fastboot mode there itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using evritra.mivenor.service.common.utilities;
using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.framework.devicemgt;
using evritra.mivenor.service.framework.services;
using evritra.mivenor.service.framework.services.Device;
using evritra.mivenor.service.framework.msgConstant;
using evritra.mivenor.service.framework.socket;
using Newtonsoft.Json.Linq;

namespace evritra.mivenor.service.framework.smartdevice
{
    public enum UseCase { SimpleDetect, FLASH }

    public enum RecipeMessageType { Information, Progress, Download, Data, Done, IMEI_AND_MODEL_NAME, Finish }

    public enum Result { SUCCESS, FAILED, CANCELLATION }

    public class RecipeMessage
    {
        public object Message { get; set; }
        public double Progress { get; set; }
        public Result OverallResult { get; set; }
    }

    /// <summary>The files a recipe flashes, by kind, and the run's other settings.</summary>
    public class RecipeResources : Dictionary<string, string>
    {
        public const string Rom = "Rom";
        public const string TooL = "Tool";
        public const string CountryCode = "CountryCode";

        public void AddResource(string kind, string uri)
        {
            this[kind] = uri;
        }
    }

    public class UseCaseRunner
    {
        /// <summary>
        /// Works on the given phone or, given none, on the first phone in fastboot mode of the device
        /// stand-in, which becomes the context's current device. SimpleDetect reports the device's
        /// variables as Data, then Done. FLASH reports the IMEI and model name (stopping with CANCELLATION
        /// when the monitor refuses them), each recipe step as Information and Progress, then Finish with
        /// the device's result; a failed flash leaves its steps in the failed-rescue log first. The run
        /// goes on a worker unless wait asks otherwise; true when it started.
        /// </summary>
        public bool Run(UseCase useCase, DeviceEx device, string recipe, RecipeResources resources, Func<RecipeMessageType, object, bool> monitor, bool wait = false)
        {
            if (device == null)
            {
                DeviceManager phones = new DeviceManager();
                phones.Refresh();
                device = phones.ConntectedDevices.FirstOrDefault(d => d.SoftStatus == DeviceSoftStateEx.FastbootMode);
                if (device == null)
                    return false;
                if (FlashContext.SingleInstance.DeviceManager != null)
                    FlashContext.SingleInstance.DeviceManager.CurrentDevice = device;
            }
            device.IsLockedForBusiness = true;
            if (wait)
                Work(useCase, device, recipe, resources, monitor);
            else
                Task.Run(() => Work(useCase, device, recipe, resources, monitor));
            return true;
        }

        private static void Work(UseCase useCase, DeviceEx device, string recipe, RecipeResources resources, Func<RecipeMessageType, object, bool> monitor)
        {
            SortedList<string, string> vars = new SortedList<string, string>(Ask(device, "getFastbootVars").ToDictionary(p => p.Key, p => p.Value));
            if (useCase == UseCase.SimpleDetect)
            {
                monitor(RecipeMessageType.Data, new RecipeMessage { Message = vars });
                monitor(RecipeMessageType.Done, new RecipeMessage { OverallResult = Result.SUCCESS });
                return;
            }
            vars.TryGetValue("sku", out string modelName);
            vars.TryGetValue("imei", out string imei);
            if (!monitor(RecipeMessageType.IMEI_AND_MODEL_NAME, new Dictionary<string, string> { { "modelname", modelName }, { "imei", imei } }))
            {
                monitor(RecipeMessageType.Finish, new RecipeMessage { OverallResult = Result.CANCELLATION, Message = "The rescue was cancelled." });
                return;
            }
            List<string> log = new List<string> { "flash " + device.Identifer + " (" + modelName + ")" };
            Result result = Result.FAILED;
            try
            {
                List<string> steps;
                using (WebClient client = new WebClient())
                {
                    steps = JObject.Parse(client.DownloadString(recipe))["steps"].Values<string>().ToList();
                }
                for (int i = 0; i < steps.Count; i++)
                {
                    log.Add(steps[i]);
                    monitor(RecipeMessageType.Information, new RecipeMessage { Message = steps[i] });
                    monitor(RecipeMessageType.Progress, new RecipeMessage { Progress = (i + 1) * 90.0 / steps.Count });
                }
                string answer = Ask(device, "flash", resources?.Values.ToList()).FirstOrDefault()?.Value;
                log.Add("device answered " + answer);
                result = answer == "SUCCESS" ? Result.SUCCESS : Result.FAILED;
            }
            catch (Exception ex)
            {
                log.Add(ex.Message);
            }
            if (result != Result.SUCCESS)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Configurations.RescueFailedLogPath));
                File.WriteAllLines(Configurations.RescueFailedLogPath, log);
            }
            monitor(RecipeMessageType.Progress, new RecipeMessage { Progress = 100, OverallResult = result });
            monitor(RecipeMessageType.Finish, new RecipeMessage { OverallResult = result, Message = result == Result.SUCCESS ? "The device was rescued." : "The device could not be rescued." });
        }

        private static List<PropItem> Ask(DeviceEx device, string action, List<string> parameters = null)
        {
            List<PropItem> content = null;
            using (MessageReaderAndWriter rw = ((TcpAndroidDevice)device).MessageManager.CreateMessageReaderAndWriter())
            {
                rw.Send(action, parameters ?? new List<string>(), 0);
                rw.Receive(MessageConstant.getResponseAction(action), ref content, 10000);
            }
            return content ?? new List<PropItem>();
        }
    }
}
