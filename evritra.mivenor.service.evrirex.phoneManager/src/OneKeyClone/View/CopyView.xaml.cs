/*
 * Runs a looping busy animation on an image. Two path animations move the TranslateTransform named
 * "transform" along the X and Y of the "StoryBordPathKey" path every 1.5 s, while the
 * RotateTransform named "rotate" spins once every 0.5 s. Animation empties the shared storyboard,
 * adds the three timelines, shows image and starts the storyboard. StopAnimation stops it, empties
 * it and collapses image. Because of that initial clear, Animation can be called again without
 * StopAnimation. CloneWindow calls Animation each time navigation lands on this view.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using evritra.mivenor.service.evrirex.phoneManager.ViewModels;
using evritra.mivenor.service.evrirex.phoneManager.OneKeyClone;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace evritra.mivenor.service.evrirex.phoneManager.OneKeyClone.View
{
    /// <summary>
    /// CopyView.xaml 的交互逻辑
    /// </summary>
    public partial class CopyView : UserControl
    {
        /// <summary>
        /// Shared by Animation and StopAnimation. It is created in the constructor so both methods
        /// can run in any order.
        /// </summary>
        private Storyboard story = null;
        public CopyView()
        {
            story = new Storyboard();
            InitializeComponent();
        }
        
        public void Animation()
        {
            // A second start without StopAnimation replaces the animations instead of adding to them.
            story.Children.Clear();
            DoubleAnimationUsingPath doublePathBarAnimation = new DoubleAnimationUsingPath();
            doublePathBarAnimation.Source = PathAnimationSource.X;
            // FindResource throws if the key is not found. The "as" cast gives null if the
            // resource is not a PathGeometry.
            doublePathBarAnimation.PathGeometry = (FindResource("StoryBordPathKey")as PathGeometry);
            doublePathBarAnimation.Duration = new Duration(TimeSpan.FromSeconds(1.5));
            doublePathBarAnimation.RepeatBehavior = RepeatBehavior.Forever;

            // Target names are resolved in the namescope of this control, which is passed to
            // Begin.
            Storyboard.SetTargetName(doublePathBarAnimation, "transform");
            Storyboard.SetTargetProperty(doublePathBarAnimation, new PropertyPath(TranslateTransform.XProperty));

            story.Children.Add(doublePathBarAnimation);

            DoubleAnimationUsingPath doublePathBarAnimation2 = new DoubleAnimationUsingPath();
            doublePathBarAnimation2.Source = PathAnimationSource.Y;
            // Uses the same path and duration as the X animation, so both coordinates follow the
            // path together.
            doublePathBarAnimation2.PathGeometry = (FindResource("StoryBordPathKey") as PathGeometry);
            doublePathBarAnimation2.Duration = new Duration(TimeSpan.FromSeconds(1.5));
            doublePathBarAnimation2.RepeatBehavior = RepeatBehavior.Forever;

            Storyboard.SetTargetName(doublePathBarAnimation2, "transform");
            Storyboard.SetTargetProperty(doublePathBarAnimation2, new PropertyPath(TranslateTransform.YProperty));

            story.Children.Add(doublePathBarAnimation2);

            // One full turn every 0.5 s, which is three turns per 1.5 s pass along the path.
            DoubleAnimation rotateAnimation = new DoubleAnimation();
            rotateAnimation.From = 0;
            rotateAnimation.To = 360;
            rotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            rotateAnimation.RepeatBehavior = RepeatBehavior.Forever;
            Storyboard.SetTargetName(rotateAnimation, "rotate");
            Storyboard.SetTargetProperty(rotateAnimation, new PropertyPath(RotateTransform.AngleProperty));
            story.Children.Add(rotateAnimation);

            image.Visibility = Visibility.Visible;
            // Passing true makes the storyboard controllable, which the Stop(this) call in
            // StopAnimation needs.
            story.Begin(this,true);
        }


        public void StopAnimation()
        {
            // 注意：Begin是在当前WPF Window里开启Storyboard的一个方法，如果要精确停止每个动画，则要定义各个动画的Name的属性，调用Stop方法的时候指向该名字
            story.Stop(this);
            // Empties the storyboard, so the next Animation call starts only its own three
            // timelines.
            story.Children.Clear();
            image.Visibility = Visibility.Collapsed;
        }
    }
}
