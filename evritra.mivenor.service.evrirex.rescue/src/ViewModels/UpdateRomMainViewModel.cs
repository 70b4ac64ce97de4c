/*
 * Holds a lazily created single instance of the ROM update view model, and the base class used by
 * the rescue view models. The instance is built on the first read of SingleInstance. Its private
 * constructor wires GoRescueViewCommand to its handler. The base class adds an owner window handle
 * that raises a property change only when the handle actually changes.
 */
using evritra.mivenor.service.evrirex.rescue.ServiceProxy;
using evritra.mivenor.service.evrirex.rescue.Unity;
using evritra.themes.generic;
using evritra.themes.generic.ViewModels;
using evritra.mivenor.service.evrirex.rescue.Entity.Contract;
using System;
using evritra.themes.generic.Command;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class UpdateRomMainViewModel : RescueViewModelBase
    {
        private static UpdateRomMainViewModel _singleInstance;
        public static UpdateRomMainViewModel SingleInstance
        {
            get
            {
                // The instance is created on the first read and reused after that. There is no
                // locking around the check.
                if (_singleInstance == null)
                {
                    _singleInstance = new UpdateRomMainViewModel();
                }
                return _singleInstance;
            }
        }

        private UpdateRomMainViewModel()
        {
            GoRescueViewCommand = new ReplayCommand(RescueViewCommandHandler);
        }

        public ReplayCommand GoRescueViewCommand { get; set; }
        private void RescueViewCommandHandler(object parameter)
        {
        }
    }
    public class RescueViewModelBase : LComboBoxViewModel
    {
        private IntPtr _ownerHandle = IntPtr.Zero;

        public IntPtr OwnerHandle
        {
            get
            {
                return _ownerHandle;
            }
            set
            {
                // Assigning the same handle again returns early, so no change notification is
                // raised.
                if (_ownerHandle == value)
                {
                    return;
                }
                _ownerHandle = value;
                OnPropertyChanged("OwnerHandle");
            }
        }

    }
}
