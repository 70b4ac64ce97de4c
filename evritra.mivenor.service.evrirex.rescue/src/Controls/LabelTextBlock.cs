/*
 * Extends Label with a title, a text string and the title's horizontal alignment as dependency
 * properties, so a style or template can bind a caption and its text and align the caption. The
 * class has no logic beyond storing these values, and Label's own Content is left untouched.
 */
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// 带文本信息提示的Label
    /// </summary>
    public class LabelTextBlock : Label
    {

        #region DependencyProperty

        /// <summary>
        /// Title属性
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
           DependencyProperty.Register("Title", typeof(string), typeof(LabelTextBlock), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get
            {
                // Defaults to string.Empty, so an unset title binds as an empty caption rather
                // than null.
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Text属性
        /// </summary>
        public static readonly DependencyProperty TextProperty =
           DependencyProperty.Register("Text", typeof(string), typeof(LabelTextBlock), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Text
        /// </summary>
        public string Text
        {
            get
            {
                // Independent of Title; setting one does not change the other.
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// TitleHorizontalAlignment
        /// </summary>
        public static readonly DependencyProperty TitleHorizontalAlignmentProperty =
          DependencyProperty.Register("TitleHorizontalAlignment", typeof(HorizontalAlignment), typeof(LabelTextBlock), new PropertyMetadata(HorizontalAlignment.Left));

        /// <summary>
        /// TitleHorizontalAlignment
        /// </summary>
        public HorizontalAlignment TitleHorizontalAlignment
        {
            get
            {
                // Defaults to HorizontalAlignment.Left; only the title's alignment is held here,
                // not the text's.
                return (HorizontalAlignment)GetValue(TitleHorizontalAlignmentProperty);
            }
            set
            {
                SetValue(TitleHorizontalAlignmentProperty, value);
            }
        }
        #endregion

    }
}
