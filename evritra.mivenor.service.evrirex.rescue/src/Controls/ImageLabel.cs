/*
 * Adds two dependency properties to Label, a brush and a text string. They are held in the WPF
 * property system with no change handling, so a style or template has to bind to them for them to
 * show.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// 可选背景图的Label控件
    /// </summary>
    public class ImageLabel : Label
    {
        #region DependencyProperty

        /// <summary>
        /// 背景图片属性
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty =
           DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(ImageLabel), new PropertyMetadata(null));

        /// <summary>
        /// 背景图片
        /// </summary>
        public Brush BackgroundBrush
        {
            get
            {
                // GetValue returns the local, styled or default value, which is null until a brush
                // is set.
                return (Brush)GetValue(BackgroundBrushProperty);
            }
            set
            {
                SetValue(BackgroundBrushProperty, value);
            }
        }


        /// <summary>
        /// 文字属性
        /// </summary>
        public static readonly DependencyProperty TextProperty =
           DependencyProperty.Register("Text", typeof(string), typeof(ImageLabel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 文字
        /// </summary>
        public string Text
        {
            get
            {
                // Returns string.Empty, the registered default, until Text is set; this value is
                // separate from the Label's Content.
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }
        #endregion

    }
}
