/*
 * Step view model that adds nothing to RescueStepViewModel beyond a parameterless constructor.
 */
namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class SelectionStepViewModel : RescueStepViewModel
    {
        public SelectionStepViewModel()
            : base()
        {
        }
    }
}
