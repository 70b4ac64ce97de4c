/*
 * Configures a message window model built on OkCancelWindowModel, through methods that each return
 * the same instance so calls can be chained. InitializeAutoOKWindow replaces the view model with a
 * new OKCancelViewModel that has fixed font sizes and grey colours. The InitializeManualOKWindow
 * variants look up a ControlTemplate in the ComponentResources or RescueComponentResources
 * singletons and store it in ContentControlTemplate. The variants that restyle the cancel button
 * cast the current ViewModel to OKCancelViewModel and write to it, so they need an
 * OKCancelViewModel in place first, for example one set by InitializeAutoOKWindow.
 */
using evritra.mivenor.service.framework.smartdevice;
using evritra.themes.generic;
using evritra.themes.generic.Controls;
using evritra.themes.generic.ViewModels;
using System.Windows.Controls;
using System.Windows.Media;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// 通用消息窗体模型类
    /// </summary>
    public class DeviceOperationWindowModel : OkCancelWindowModel
    {
        /// <summary>
        /// When the base class asks for a default view model, this supplies
        /// OKCancelViewModel.DefaultValues().
        /// </summary>
        protected override ViewModelBase GetDefaultViewModel()
        {
            return OKCancelViewModel.DefaultValues();
        }
        /// <summary>
        /// Builds a fresh view model instead of editing the current one, so no earlier styling
        /// carries over.
        /// </summary>
        public DeviceOperationWindowModel InitializeAutoOKWindow()
        {
            var viewModel = new OKCancelViewModel();
            viewModel.TitleIconImageSource = null;
            viewModel.TitleFontSize = 20;
            viewModel.TitleForeground = new SolidColorBrush(Color.FromRgb(0x8f, 0x8f, 0x8f));
            viewModel.ContentFontSize = 15;
            // ColorConverter returns an object, so it is unboxed to Color before the brush is
            // made.
            viewModel.ContentForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#777776"));
            viewModel.CancelButtonBackground = new SolidColorBrush(Color.FromRgb(0xE5, 0xE5, 0xE5));
            viewModel.CancelButtonForeground = new SolidColorBrush(Color.FromRgb(0x8f, 0x8f, 0x8f));
            viewModel.CancelButtonTextFontSize = 25;
            // Replaces whatever view model was set before; the template is not touched here.
            base.ViewModel = viewModel;
            return this;
        }
        /// <summary>
        /// Picks the content template by button style; any value not handled in the switch keeps
        /// the defaultOKWindowTemplate loaded first.
        /// </summary>
        public DeviceOperationWindowModel InitializeManualOKWindow(ButtonStyle buttonStyle)
        {
            ControlTemplate template = ComponentResources.SingleInstance.GetResource("defaultOKWindowTemplate") as ControlTemplate;
            switch (buttonStyle)
            {
                case ButtonStyle.AutoCloseStyle:
                    // The auto-close template is looked up in RescueComponentResources, while the
                    // other templates come from ComponentResources.
                    template = RescueComponentResources.SingleInstance.GetResource("defaultDeviceOperationAutoOKWindowTemplate") as ControlTemplate;
                    OKCancelViewModel okCancelView = base.ViewModel as OKCancelViewModel;
                    // The cancel button uses image brushes instead of a plain colour, one for the
                    // normal state and one for mouse-over.
                    okCancelView.CancelButtonBackground = new ImageBrush() { ImageSource = ComponentResources.SingleInstance.GetResource("drawingImage_close_normal") as ImageSource };
                    okCancelView.CancelButtonMouseOverBackground = new ImageBrush() { ImageSource = ComponentResources.SingleInstance.GetResource("drawingImage_close_mouseover") as ImageSource };
                    break;
                case ButtonStyle.CommonStyle:
                    template = ComponentResources.SingleInstance.GetResource("defaultOKWindowTemplate") as ControlTemplate;
                    break;
                case ButtonStyle.OkCancelStyle:
                    template = ComponentResources.SingleInstance.GetResource("defaultOKCancelWindowTemplate") as ControlTemplate;
                    break;
            }
            base.ContentControlTemplate = template;
            return this;
        }
        /// <summary>
        /// Works like the AutoCloseStyle case but always uses the "Ex" auto-close template, and it
        /// needs the same OKCancelViewModel to be in place.
        /// </summary>
        public DeviceOperationWindowModel InitializeManualOKWindow()
        {
            ControlTemplate template = RescueComponentResources.SingleInstance.GetResource("defaultDeviceOperationAutoOKWindowTemplateEx") as ControlTemplate;
            OKCancelViewModel okCancelView = base.ViewModel as OKCancelViewModel;
            okCancelView.CancelButtonBackground = new ImageBrush() { ImageSource = ComponentResources.SingleInstance.GetResource("drawingImage_close_normal") as ImageSource };
            okCancelView.CancelButtonMouseOverBackground = new ImageBrush() { ImageSource = ComponentResources.SingleInstance.GetResource("drawingImage_close_mouseover") as ImageSource };
            base.ContentControlTemplate = template;
            return this;
        }
        /// <summary>
        /// Only swaps the template; the view model and its cancel-button brushes are left
        /// unchanged.
        /// </summary>
        public DeviceOperationWindowModel InitializeManualOKWindowEx()
        {
            ControlTemplate template = ComponentResources.SingleInstance.GetResource("defaultOKWindowTemplateEx") as ControlTemplate;

            base.ContentControlTemplate = template;
            return this;
        }
    }
}
