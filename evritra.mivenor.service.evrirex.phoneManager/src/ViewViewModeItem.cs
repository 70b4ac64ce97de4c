/*
 * Pairs a view control with its view model and a name. The constructor sets the view's DataContext
 * to the view model. Reassigning ViewModel later leaves the DataContext on the original object.
 */
using System;
using System.Windows.Controls;

using evritra.mivenor.service.evrirex.phoneManager.ViewModels;
using evritra.themes.generic.ViewModels ;

namespace evritra.mivenor.service.evrirex.phoneManager {
    public class ViewViewModeItem {
        public ViewViewModeItem( Control view , ViewModelBase viewModel, string viewName ) {
            this.View = view;
            this.ViewModel = viewModel;
            this.View.DataContext = this.ViewModel;
            this.ViewName =viewName ;
        }

        /// <summary>
        /// Computed from the current View on each read.
        /// </summary>
        public Type ViewType { get { return this.View.GetType() ; } }
                
        public ViewModelBase ViewModel{get;set;}
        
        public Control View { get; set; }

        public String ViewName { get; private set; }
        
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public String DeviceID { get; set; }
    }
}
