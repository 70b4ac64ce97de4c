using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using evritra.mivenor.service.common.webservices.Content;
using evritra.mivenor.service.evrirex.hostproxy;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using evritra.mivenor.service.evrirex.rescue.manager;
using evritra.mivenor.service.framework.services.Device;
using evritra.mivenor.service.framework.smartdevice;
using Newtonsoft.Json.Linq;

namespace evritra.mivenor.service.evrirex.flash.common
{
    /// <summary>The ROM matched for a device read in fastboot, and the parameters it was asked with.</summary>
    public class AutoMatchResource
    {
        public ResourceResponseModel resource { get; set; }
        public Dictionary<string, string> aparams { get; set; }
    }

    public class FlashBusiness
    {
        /// <summary>The service's parameter names and the fastboot variables that hold them.</summary>
        public static readonly Dictionary<string, string> FastbootParamsToValue = new Dictionary<string, string>
        {
            { "modelName", "sku" },
            { "fingerPrint", "ro.build.fingerprint" },
            { "blurVersion", "ro.build.version.full" },
            { "memory", "ram" },
            { "country", "ro.carrier" },
            { "simCount", "simcount" },
            { "imei", "imei" },
            { "sn", "serialno" }
        };

        /// <summary>A rescue is recorded for the signed-in user, so one must be signed in.</summary>
        public static bool UserCheck()
        {
            if (HostProxy.User.user != null)
            {
                return true;
            }
            Messagebox.Instance.MessageBoxOneButton(string.Empty, "Please sign in before the rescue.", "OK", null);
            return false;
        }

        /// <summary>The match must come from the service's current answer (no code, or the success code).</summary>
        public static bool NewestCheck(string code)
        {
            if (string.IsNullOrEmpty(code) || code == StaticResource.Content.SUCCESS_CODE)
            {
                return true;
            }
            Messagebox.Instance.MessageBoxOneButton(string.Empty, "The firmware information has changed, please match the device again.", "OK", null);
            return false;
        }

        /// <summary>
        /// Reads the device's fastboot variables, asks the service which parameters its model needs and
        /// matches its ROM with them; aparams stays null when a needed variable cannot be read.
        /// </summary>
        public AutoMatchResource Match(DeviceEx device)
        {
            SortedList<string, string> vars = null;
            new UseCaseRunner().Run(UseCase.SimpleDetect, device, null, null, (type, content) =>
            {
                if (type == RecipeMessageType.Data)
                {
                    vars = (content as RecipeMessage)?.Message as SortedList<string, string>;
                }
                return true;
            }, true);
            if (vars == null || !vars.TryGetValue(FastbootParamsToValue["modelName"], out string modelName))
            {
                return null;
            }
            JToken names = new evritra.mivenor.service.common.webservices.Services.Services().Request(StaticResource.WebAPI.RESUCE_AUTOMATCH_GETPARAMS_MAPPING, new JObject { { "modelName", modelName } });
            ResourceRequestModel request = new ResourceRequestModel { modelName = modelName };
            Dictionary<string, string> aparams = new Dictionary<string, string>();
            foreach (string name in names?["params"]?.Values<string>() ?? Enumerable.Empty<string>())
            {
                if (!FastbootParamsToValue.TryGetValue(name, out string key) || !vars.TryGetValue(key, out string value))
                {
                    return new AutoMatchResource();
                }
                aparams[name] = value;
                request.AddParameter(name, value);
            }
            return new AutoMatchResource { resource = ResourceManager.SingleInstance.GetRescueResources(request, out string code, true), aparams = aparams };
        }
    }

}

namespace evritra.mivenor.service.evrirex.rescue.service
{
    /// <summary>Tips the flashing posts while it runs, handed to whoever listens.</summary>
    public class MessageQueue
    {
        private readonly ConcurrentQueue<object> queue = new ConcurrentQueue<object>();
        private volatile bool monitoring = true;

        public static MessageQueue Instance { get; } = new MessageQueue();

        public event Action<object, object> OnQueueChanged;

        public void Enqueue(object item)
        {
            queue.Enqueue(item);
            while (monitoring && queue.TryDequeue(out object next))
            {
                OnQueueChanged?.Invoke(this, next);
            }
        }

        /// <summary>Drops what waits and listens again.</summary>
        public void Clear()
        {
            while (queue.TryDequeue(out _)) { }
            monitoring = true;
        }

        public void StopMonitor()
        {
            monitoring = false;
        }
    }
}
