/*
 * Entry point of the rescue plugin for the host. The constructor hands the FlashContext to
 * RescueFlashContext.Initialize. Init merges the rescue theme dictionary into the application
 * resources. CreateControl records the current dispatcher and builds the MainView with a new
 * MainViewModel, and Dispose later disposes that view. CanClose always answers false, and
 * IsExecuteWork reports the shared FlashContext flag for running rescue work.
 */
using System.Windows;

using evritra.mivenor.service.framework.services;

using evritra.mivenor.service.evrirex.flash.common;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Controls;
using evritra.mivenor.service.evrirex.rescue.Business;
using evritra.mivenor.service.evrirex.rescue.ViewModels;
using evritra.mivenor.service.evrirex.hostproxy;

namespace evritra.mivenor.service.evrirex.rescue
{
    public class Plugin : PluginBase
    {
        public static System.Windows.Threading.Dispatcher MainDispatcher { get; private set; }
        public static readonly string Category = "evrirex-plugin-Flash-Rescue";

        /// <summary>
        /// Read from the host proxy on every access, not cached here.
        /// </summary>
        public static GoogleAnalytics.Tracker Tracker
        {
            get
            {
                return HostProxy.GoogleAnalyticsTracker.Tracker;
            }
        }

        /// <summary>
        /// Set only by CreateControl; Dispose relies on it.
        /// </summary>
        MainView m_BrickFlashFrame;

        public override void Init()
        {
            // Each call adds the same singleton dictionary to the merged list again.
            Application.Current.Resources.MergedDictionaries.Add(RescueComponentResources.SingleInstance.ResourceDictionary);
        }

        public Plugin(FlashContext context)
        {
            RescueFlashContext.Initialize(context);
        }

        public override FrameworkElement CreateControl()
        {
            // Captures the dispatcher of the thread that builds the view; MainDispatcher stays
            // null until CreateControl has run.
            MainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            m_BrickFlashFrame = new MainView { DataContext = new MainViewModel() };
            return m_BrickFlashFrame;
        }

        public override void Dispose()
        {
            // Requires CreateControl to have run first, because the field is null before that.
            m_BrickFlashFrame.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Returns false in every case.
        /// </summary>
        public override bool CanClose()
        {
            return false;
        }

        public override bool IsExecuteWork()
        {
            return FlashContext.SingleInstance.IsExecuteRescueWork;
        }
    }
}
