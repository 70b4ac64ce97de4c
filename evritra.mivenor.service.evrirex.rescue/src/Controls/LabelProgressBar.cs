/*
 * Adds Title and Percent string dependency properties to ProgressBar for a template to bind to.
 * Neither is computed from Value, Minimum or Maximum, so the caller must keep Percent in step with
 * the bar's progress.
 */
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// 带标题和百分比的进度条
    /// </summary>
    public class LabelProgressBar : ProgressBar
    {

        #region DependencyProperty

        /// <summary>
        /// Title属性
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
           DependencyProperty.Register("Title", typeof(string), typeof(LabelProgressBar), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get
            {
                // Returns string.Empty until a title is set.
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Percent属性
        /// </summary>
        public static readonly DependencyProperty PercentProperty =
           DependencyProperty.Register("Percent", typeof(string), typeof(LabelProgressBar), new PropertyMetadata(string.Empty, (dobj, dpc) => {
           }));

        /// <summary>
        /// Percent
        /// </summary>
        public string Percent
        {
            get
            {
                // Setting Percent runs no logic of its own here; it only updates the stored value
                // and its bindings.
                return (string)GetValue(PercentProperty);
            }
            set
            {
                SetValue(PercentProperty, value);
            }
        }
        #endregion



    }
}
