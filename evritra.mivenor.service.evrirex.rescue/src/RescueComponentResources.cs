/*
 * Lazily created singleton that holds the rescue theme resource dictionary. The dictionary is
 * loaded from the Themes/Themes.xaml component URI in this assembly, and Plugin.Init merges it
 * into the application. GetResource looks a key up in this dictionary and returns null when the
 * key is absent.
 */
using System;
using System.Linq;
using System.Windows;
using evritra.mivenor.service.framework.services;

namespace evritra.mivenor.service.evrirex.rescue
{
    public class RescueComponentResources
    {
        private static RescueComponentResources _singleInstance;

        private RescueComponentResources()
        {
            this.ResourceDictionary = new ResourceDictionary() { Source = new Uri("/evritra.mivenor.service.evrirex.rescue;component/Themes/Themes.xaml", UriKind.Relative) };
        }

        public static RescueComponentResources SingleInstance
        {
            get
            {
                // Creation takes no lock, so the first access should come from a single thread,
                // such as the UI thread.
                if (_singleInstance == null)
                {
                    _singleInstance = new RescueComponentResources();
                }

                return _singleInstance;
            }
        }

        public ResourceDictionary ResourceDictionary { get; private set; }

        /// <summary>
        /// Checking Contains first gives null, not an exception, for an unknown key.
        /// </summary>
        public object GetResource(object key)
        {
            if (this.ResourceDictionary.Contains(key))
            {
                return this.ResourceDictionary[key];
            }
            else
            {
                return null;
            }
        }
    }
}
