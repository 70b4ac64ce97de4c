/*
 * List item view model with an IsUsed flag that starts false and raises an "IsUsed" change
 * notification on every set, even when the value is unchanged.
 */
namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class ListBoxItemViewModel:RescueViewModelBase
    {
        private bool isUsed = false;
        public bool IsUsed 
        {
            get
            {
                return isUsed;
            }
            set
            {
                isUsed = value;
                this.OnPropertyChanged("IsUsed");
            }
        }
    }
}
