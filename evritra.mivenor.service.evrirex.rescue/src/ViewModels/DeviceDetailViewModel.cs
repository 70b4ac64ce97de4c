/*
 * Wraps one DeviceModel for the device detail view. The constructor sets Device through its
 * property, so the change notification already fires during construction. Later assignments notify
 * bindings in the same way.
 */
using evritra.themes.generic.ViewModels;
using System.Windows;
using System.Windows.Controls;
using evritra.themes.generic;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Business;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class DeviceDetailViewModel : ViewModelBase
    {
        private DeviceModel _Device;
        public DeviceDetailViewModel(DeviceModel device)
        {
            Device = device;           
        }

        public DeviceModel Device
        {
            get { return _Device; }
            set
            {
                _Device = value;
                // Raised on every assignment, even when the same device is set again.
                OnPropertyChanged("Device");
            }
        }
    }
}
