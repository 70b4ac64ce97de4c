/*
 * Extends Button with four dependency properties: a hover brush, a background image, a text string
 * and a disabled-state brush. They only store values in the WPF property system, and the class
 * draws nothing and reacts to no change. Any use of these values has to come from a style or
 * template that binds to them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    public class ImageButton : Button
    {

        /// <summary>
        /// Defaults to null, so with no value set a binding to it yields no brush.
        /// </summary>
        public static readonly DependencyProperty OnMouseOverBackgroundBrushProperty =
            DependencyProperty.Register("OnMouseOverBackgroundBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush OnMouseOverBackgroundBrush
        {
            get
            {
                return (Brush)GetValue(OnMouseOverBackgroundBrushProperty);
            }
            set
            {
                SetValue(OnMouseOverBackgroundBrushProperty, value);
            }
        }

        /// <summary>
        /// Registered with no change callback, so setting a new image only updates the stored value
        /// and whatever is bound to it.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageSourceProperty =
          DependencyProperty.Register("BackgroundImageSource", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null));

        public ImageSource BackgroundImageSource
        {
            get
            {
                return (ImageSource)GetValue(BackgroundImageSourceProperty);
            }
            set
            {
                SetValue(BackgroundImageSourceProperty, value);
            }
        }

        /// <summary>
        /// Defaults to string.Empty rather than null, so bindings get a non-null string even when
        /// Text is never set.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
          DependencyProperty.Register("Text", typeof(String), typeof(ImageButton), new PropertyMetadata(string.Empty));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public static readonly DependencyProperty DisableBackgroundBrushProperty =
          DependencyProperty.Register("DisableBackgroundBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush DisableBackgroundBrush
        {
            get
            {
                return (Brush)GetValue(DisableBackgroundBrushProperty);
            }
            set
            {
                SetValue(DisableBackgroundBrushProperty, value);
            }
        }



    }
}
