using System;
using System.Windows;
using System.Windows.Threading;
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.framework.services;

namespace evritra.mivenor.service.framework.services
{
    /// <summary>A plug-in the host loads: it builds its control and tells whether it may close.</summary>
    public abstract class PluginBase : IDisposable
    {
        public virtual void Init() { }

        public abstract FrameworkElement CreateControl();

        public virtual bool IsExecuteWork() => false;

        public virtual bool CanClose() => true;

        public virtual void Dispose() { }
    }
}

namespace evritra.mivenor.service.evrirex.flash.common
{
    /// <summary>What the host hands the flash plug-ins; the host fills it before it creates them.</summary>
    public class FlashContext
    {
        public static FlashContext SingleInstance { get; } = new FlashContext();

        public IHost Host { get; set; }
        public Action<string, object> FrameCallback { get; set; }
        /// <summary>Hands a plug-in's result ("MAIN", "AUTO_MATCH") back to the host.</summary>
        public Action<string, object> PluginCallbackAction { get; set; }
        /// <summary>Opens the host's tutorial of the given name.</summary>
        public Action<string> TutorialClickAction { get; set; }
        public DeviceManager DeviceManager { get; set; }
        public DownloadManager DownloadManager { get; set; }
        public Dispatcher CurrentDispatcher { get; set; }
        public LogHelper Logger { get; set; } = LogHelper.LogInstance;
        public ILanguage LanuageService { get; set; }
        /// <summary>True while a rescue runs, so the host keeps the plug-in open.</summary>
        public bool IsExecuteRescueWork { get; set; }
    }

    /// <summary>After a rescue: a failed one leads the user to the host's tutorial for the brand and category.</summary>
    public static class FlashFailedGuide
    {
        public static void CollectFalshResult(string userId, string modelName, bool success)
        {
            LogHelper.LogInstance.Info(string.Format("rescue result of user {0}, model {1}: {2}", userId, modelName, success ? "success" : "failed"));
        }

        public static void Show(string key, bool success)
        {
            if (!success)
            {
                FlashContext.SingleInstance.TutorialClickAction?.Invoke(key);
            }
        }
    }
}
