/*
 * This wrapper around a FlashContext gives rescue code one object for the host, device and
 * download managers, frame callback, dispatcher, logger and language service. Initialize builds
 * the instance from a given context. Otherwise SingleInstance builds it on first access from
 * FlashContext.SingleInstance. The wrapped context lives in a static field, so every instance
 * reads the same context and the most recent constructor call decides which one that is.
 */
using evritra.mivenor.service.common.log;
using evritra.mivenor.service.framework.services;
using evritra.mivenor.service.evrirex.flash.common;
using System;

namespace evritra.mivenor.service.evrirex.rescue.common
{
    public class RescueFlashContext
    {
        /// <summary>
        /// Static, so building a new instance also changes the context seen by instances created
        /// earlier.
        /// </summary>
        private static FlashContext _context = null;

        private static RescueFlashContext _singleInstance;

        public static void Initialize(FlashContext context)
        {
            _singleInstance = new RescueFlashContext(context);
        }

        /// <summary>
        /// Unlike the null-checked getters below, this reads the context directly and needs one to
        /// be set.
        /// </summary>
        public IHost Host
        {
            get
            {
                return _context.Host;
            }
        }

        private RescueFlashContext(FlashContext context)
        {
            _context = context;
        }

        public static RescueFlashContext SingleInstance
        {
            get
            {
                // Used only when Initialize has not run. The wrapper then takes
                // FlashContext.SingleInstance as it is at this moment.
                if (_singleInstance == null)
                {
                    _singleInstance = new RescueFlashContext(FlashContext.SingleInstance);
                }

                return _singleInstance;
            }
        }

        public System.Action<string, object> FrameCallback
        {
            get
            {
                // Returns null instead of throwing when no context has been set. DeviceManager,
                // DownloadManager and CurrentDispatcher follow the same rule.
                if (_context != null)
                {
                    return _context.FrameCallback;
                }

                return null;
            }
        }

        public DeviceManager DeviceManager
        {
            get
            {
                if (_context != null)
                {
                    return _context.DeviceManager;
                }

                return null;
            }
        }

        public DownloadManager DownloadManager
        {
            get
            {
                if (_context != null)
                {
                    return _context.DownloadManager;
                }

                return null;
            }
        }

        public IntPtr HostMainWindowHandle
        {
            get
            {
                // Goes through Host, so both the context and its host must be non-null.
                return _context.Host.HostMainWindowHandle;
            }
        }


        public System.Windows.Threading.Dispatcher CurrentDispatcher
        {
            get
            {
                if (_context != null)
                {
                    return _context.CurrentDispatcher;
                }

                return null;
            }
        }

        public LogHelper Logger
        {
            get
            {
                // No null check here, so logging through this property needs a context to be set.
                return _context.Logger;
            }
        }

        public ILanguage LanguageService
        {
            get
            {
                return _context.LanuageService;
            }
        }
    }
}
