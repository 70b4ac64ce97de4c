/*
 * Shows one lookup result as a clickable row in the picker's popup. Hovering toggles
 * IsChoosenItem, which makes the text red and medium weight, or gray and normal weight. A click
 * logs and raises ChooseTextEvent with the row as sender, and the listener reads StrContent and
 * ItemContent from it.
 */
using evritra.mivenor.service.evrirex.rescue.common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    public partial class TextBlockEx_ModelScrollItem : UserControl
    {
        public object ItemContent { get; set; }

        public event EventHandler ChooseTextEvent;
        /// <summary>
        /// Each row creates its own brushes: red marks the hovered row, gray the rest.
        /// </summary>
        SolidColorBrush solidColorBrushFirst = new SolidColorBrush(Color.FromRgb(228, 30, 29));
        SolidColorBrush solidColorBrush = new SolidColorBrush(Color.FromRgb(128, 128, 128));
        LinearGradientBrush bgColor;
        bool isChoosenItem;

        public TextBlockEx_ModelScrollItem(string strContent, object itemContent)
        {
            InitializeComponent();
            this.StrContent = strContent;
            this.ItemContent = itemContent;
            // This has to come after InitializeComponent because the setter styles ItemText, which
            // exists only once the XAML has loaded; every row starts unhighlighted.
            this.IsChoosenItem = false;
            // FindResource throws if BackgroundLinear is not found in this control's resources or
            // those above it.
            bgColor = this.FindResource("BackgroundLinear") as LinearGradientBrush;
        }

        public bool IsChoosenItem
        {
            get
            {
                return isChoosenItem;
            }
            set
            {
                isChoosenItem = value;
                if (value)
                {
                    this.ItemText.Foreground = this.solidColorBrushFirst;
                    this.ItemText.FontWeight = FontWeights.Medium;
                }
                else
                {
                    this.ItemText.Foreground = this.solidColorBrush;
                    this.ItemText.FontWeight = FontWeights.Normal;
                }
            }
        }

        void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BrickFlashCommonHelper.LoggerInstance.Info("evritra.mivenor.service.evrirex.rescue.Controls.TextBlockEx_ModelScrollItem MouseDown event set..");
            if (this.ChooseTextEvent != null)
            {
                // The arguments are null; the listener needs only the sender.
                ChooseTextEvent(this, null);
            }
        }

        void MainBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            IsChoosenItem = true;
        }

        void MainBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            IsChoosenItem = false;
        }

        public string StrContent
        {
            get { return (string)this.GetValue(StrContentProperty); }
            set { this.SetValue(StrContentProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string; the constructor sets it to the row's display text.
        /// </summary>
        public static readonly DependencyProperty StrContentProperty =
            DependencyProperty.Register("StrContent", typeof(string), typeof(TextBlockEx_ModelScrollItem),
          new PropertyMetadata(string.Empty));
    }
}
