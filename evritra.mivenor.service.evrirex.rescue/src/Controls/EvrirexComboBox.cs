/*
 * Subclasses ComboBox with only an empty constructor, so it acts as the base control.
 */
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    public class EvrirexComboBox : ComboBox
    {
       public EvrirexComboBox()
        {
        }

    }
}
