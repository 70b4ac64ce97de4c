/*
 * Event data carrying the list item that became selected. The parameterless constructor leaves
 * SelectedItem null, and the item can only be assigned at construction.
 */
using System;

namespace evritra.mivenor.service.evrirex.rescue.ViewModels
{
    public class ListBoxSelectedItemChangedEventArgs:EventArgs
    {
        public ListBoxSelectedItemChangedEventArgs()
            : base() { }
        public ListBoxSelectedItemChangedEventArgs(ListBoxItemViewModel item)
            : base()
        {
            this.SelectedItem = item;
        }

        public ListBoxItemViewModel SelectedItem
        {
            get;
            private set;
        }
    }
}
