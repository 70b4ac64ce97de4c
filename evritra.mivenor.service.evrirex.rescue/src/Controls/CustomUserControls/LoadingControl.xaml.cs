using evritra.mivenor.service.framework.lang;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace evritra.mivenor.service.evrirex.rescue.Controls.CustomUserControls
{
    /// <summary>
    /// LoadingControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        /// <summary>
        /// Each LoadingControl has its own storyboard, so one control stopping does not stop the others.
        /// </summary>
        Storyboard sbCarch = new Storyboard();
        public LoadingControl()
        {
            this.InitializeComponent();
            // The first start comes from Loaded: LoadingVisibility defaults to Visible, and its
            // callback fires only when the value changes.
            Loaded += LoadingControl_Loaded;

        }
        private void LoadingControl_Loaded(object sender, RoutedEventArgs e)
        {
            ExecuteAnimation();
        }

        /// <summary>
        /// 加载动作提示信息
        /// </summary>
        public static readonly DependencyProperty LoadMessageProperty = DependencyProperty.Register("LoadMessage", typeof(string), typeof(LoadingControl), new PropertyMetadata("Loading..."));
        /// <summary>
        /// 控件显示隐藏属性
        /// </summary>
        public static readonly DependencyProperty LoadingVisibilityProperty = DependencyProperty.Register("LoadingVisibility", typeof(Visibility), typeof(LoadingControl), new PropertyMetadata(Visibility.Visible,PropertyChanged));
        /// <summary>
        /// 加载动作提示信息
        /// </summary>
        public string LoadMessage
        {
            get { return (string)base.GetValue(LoadMessageProperty); }
            set { base.SetValue(LoadMessageProperty, value); }
        }
        /// <summary>
        /// 控件显示隐藏属性
        /// </summary>
        public Visibility LoadingVisibility
        {
            get { return (Visibility)base.GetValue(LoadingVisibilityProperty); }
            set { base.SetValue(LoadingVisibilityProperty, value); }
        }

        /// <summary>
        /// 显示隐藏属性变更时
        /// </summary>
        /// <param name="dobj"></param>
        /// <param name="e"></param>
        private static void PropertyChanged(DependencyObject dobj , DependencyPropertyChangedEventArgs e)
        {
            // Begin and Stop act on dobj's own storyboard.
            Storyboard sbCarch = ((LoadingControl)dobj).sbCarch;
            if ((Visibility)e.NewValue == Visibility.Visible)
                sbCarch.Begin();
            else 
                sbCarch.Stop();                
        }

        /// <summary>
        /// 执行动画
        /// </summary>
        private void ExecuteAnimation()
        {
            // The property path below needs RenderTransform to be a RotateTransform.
            imgCash.RenderTransform = rotate;
            // 0 to 360 degrees in one second with Forever repeat gives one turn per second, about
            // the centre set by RenderTransformOrigin 0.5,0.5.
            DoubleAnimation doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTarget(doubleAnimation, imgCash);
            // "(0).(1)" resolves through the array to RenderTransform.Angle.
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(0).(1)", new DependencyProperty[] { Image.RenderTransformProperty, RotateTransform.AngleProperty }));

            // Loaded runs again on each reload, so the previous animation is replaced.
            sbCarch.Children.Clear();
            sbCarch.Children.Add(doubleAnimation);
            sbCarch.RepeatBehavior = RepeatBehavior.Forever;
            sbCarch.Begin();
        }
    }
}
