/*
 * View model that exposes two commands, GoUpdateCommand and GoRescueCommand. The constructor binds
 * each command to its own private handler, which receives the command parameter. Property-change
 * support comes from RescueViewModelBase.
 */
using evritra.themes.generic.Command;
using System;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class FlashListViewModel : RescueViewModelBase
    {
        #region Properties
        public ReplayCommand GoUpdateCommand
        {
            get;
            set;
        }
        public ReplayCommand GoRescueCommand
        {
            get;
            set;
        }
        #endregion

        public FlashListViewModel()
            : base()
        {
            this.GoUpdateCommand = new ReplayCommand(GoUpdateCommandHandler);
            this.GoRescueCommand = new ReplayCommand(GoRescueCommandHandler);

        }

        private void GoUpdateCommandHandler(object parameter)
        {

        }

        private void GoRescueCommandHandler(object parameter)
        {

        }
    }
}
