using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace evritra.themes.generic.Controls
{
    /// <summary>A combo box that hands its selected item to a command.</summary>
    public class LComboBox : ComboBox
    {
        public static readonly DependencyProperty SelectionChangedCommandProperty =
            DependencyProperty.Register(nameof(SelectionChangedCommand), typeof(ICommand), typeof(LComboBox));

        public ICommand SelectionChangedCommand
        {
            get { return (ICommand)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChangedCommand?.Execute(SelectedItem);
        }
    }
}
