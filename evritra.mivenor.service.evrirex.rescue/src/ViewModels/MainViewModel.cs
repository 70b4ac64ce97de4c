/*
 * Shell view model that holds the element shown as the current view. It starts with an
 * UpdateMainView backed by a new UpdateMainViewModel, raises a change notification whenever
 * CurrentView is set, and reads that view's data context back through ResuceDataContext.
 */
using evritra.mivenor.service.evrirex.rescue.Controls;
using System.Windows;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class MainViewModel : RescueViewModelBase
    {
        private FrameworkElement _currentView;

        public FrameworkElement CurrentView
        {
            get
            {
                return _currentView;
            }

            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        public MainViewModel()
        {
            CurrentView = new UpdateMainView { DataContext = new UpdateMainViewModel() };
        }

        /// <summary>
        /// Returns null both when there is no current view and when the view's DataContext is not
        /// an UpdateMainViewModel.
        /// </summary>
        public UpdateMainViewModel ResuceDataContext
        {
            get
            {
                if (CurrentView == null)
                    return null;

                return CurrentView.DataContext as UpdateMainViewModel;
            }
        }

       
    }
}
