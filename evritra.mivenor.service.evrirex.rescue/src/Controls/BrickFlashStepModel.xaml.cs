/*
 * Shows one step of a step indicator, where a change of selection is played as a chosen-colour
 * overlay sweeping across a box and a connecting line. Setting StepChoosed calls ExcuteAnimation,
 * which picks width animations by stepItemModelType and by the new state and runs them together in
 * one storyboard. When it completes, sbMain_Completed applies the final colours and snaps both
 * overlays back to zero width. The brushes are looked up once in the constructor, and the overlay
 * lengths come from UCCustomWidth and UCCustomLineWidth, so those and stepItemModelType should be
 * set before StepChoosed changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using evritra.mivenor.service.evrirex.rescue.Entity;
namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// BrickFlashStepModel.xaml 的交互逻辑
    /// </summary>    
    public partial class BrickFlashStepModel : UserControl
    {
        /// <summary>
        /// Full width that the box overlay grows to or shrinks from; with the default 0, every box
        /// animation runs from 0 to 0 and shows nothing.
        /// </summary>
        public static readonly DependencyProperty UCCustomWidthProperty = DependencyProperty.Register("UCCustomWidth", typeof(double), typeof(BrickFlashStepModel), new PropertyMetadata((double)0));

        /// <summary>
        /// Full width of the line overlay, used the same way as UCCustomWidth; its default of 0
        /// also makes the line animations invisible.
        /// </summary>
        public static readonly DependencyProperty UCCustomLineWidthProperty = DependencyProperty.Register("UCCustomLineWidth", typeof(double), typeof(BrickFlashStepModel), new PropertyMetadata((double)0));

        public static readonly DependencyProperty StrStepTitleProperty = DependencyProperty.Register("StrStepTitle", typeof(string), typeof(BrickFlashStepModel), new PropertyMetadata(string.Empty));
        private StepItemModelType _stepItemModelType;
        /// <summary>
        /// Resolved once from resources in InitializeResource and reused by every animation and
        /// completion step.
        /// </summary>
        private SolidColorBrush BorderChooseBg, BorderNotChooseBg, TextBlockChooseBg, TextBlockNotChooseBg;

        /// <summary>
        /// A plain field rather than a dependency property, so changing it animates nothing on its
        /// own; it defaults to NextStep (0) and is read only when StepChoosed is assigned.
        /// </summary>
        public StepItemModelType stepItemModelType { get => _stepItemModelType; set => _stepItemModelType = value; }
        #region 动画
        /// <summary>
        /// Durations are in seconds. BorderAnimationDuration times the box bar and
        /// RectAnimationDuration the line bar.
        /// </summary>
        private double BorderAnimationDuration = 0.4;
        /// <summary>
        /// Serves both as the line bar's running time and as the delay before the other bar starts,
        /// so that the two bars run one after the other.
        /// </summary>
        private double RectAnimationDuration = 0.3;
        public BrickFlashStepModel()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the named elements it paints exist only
            // once the XAML is loaded.
            InitializeResource();
        }
        
        private void InitializeResource()
        {
            // FindResource throws if a key is missing, while the as cast leaves a field null when
            // the resource is not a SolidColorBrush.
            BorderChooseBg = FindResource("BorderChooseBg") as SolidColorBrush;
            BorderNotChooseBg = FindResource("BorderNotChooseBg") as SolidColorBrush;
            TextBlockChooseBg = FindResource("TextBlockChooseBg") as SolidColorBrush;
            TextBlockNotChooseBg = FindResource("TextBlockNotChooseBg") as SolidColorBrush;
            // Both overlays take the chosen brush, so the sweep shows the chosen colour over the
            // box and line before their own colours change.
            BorderAnimationChoose.Background = BorderChooseBg;
            RectangleAnimationChoose.Fill = BorderChooseBg;
        }
        private bool stepChoosed;
        public bool StepChoosed
        {
            get { return stepChoosed; }
            set
            {
                // Every assignment, even of an unchanged value, starts a new animation.
                stepChoosed = value;
                ExcuteAnimation();
            }
        }

        //HorizontalAlignment 左右
        private void ExcuteAnimation()
        {
            DoubleAnimation animationWidthDouble = null, animationLineWidthDouble = null;
            if (stepChoosed)
            {
                switch (stepItemModelType)
                {
                    case StepItemModelType.NextStep:
                        // Left alignment anchors the growing overlay at the left edge, so the
                        // colour sweeps rightwards.
                        BorderAnimationChoose.HorizontalAlignment = HorizontalAlignment.Left;                        
                        animationWidthDouble = new DoubleAnimation(0, UCCustomWidth, new Duration(TimeSpan.FromSeconds(BorderAnimationDuration)));
                        Storyboard.SetTarget(animationWidthDouble, BorderAnimationChoose);
                        Storyboard.SetTargetProperty(animationWidthDouble, new PropertyPath(WidthProperty));
                        break;
                    case StepItemModelType.BackStep:
                        BorderAnimationChoose.HorizontalAlignment = HorizontalAlignment.Right;
                        // The line fills over the first 0.3 s, then the box starts at 0.3 s and is
                        // full at 0.7 s.
                        animationLineWidthDouble = new DoubleAnimation(0, UCCustomLineWidth, new Duration(TimeSpan.FromSeconds(RectAnimationDuration)));
                        Storyboard.SetTarget(animationLineWidthDouble, RectangleAnimationChoose);
                        Storyboard.SetTargetProperty(animationLineWidthDouble, new PropertyPath(WidthProperty));
                        
                        animationWidthDouble = new DoubleAnimation(0, UCCustomWidth, new Duration(TimeSpan.FromSeconds(BorderAnimationDuration)));
                        animationWidthDouble.BeginTime = TimeSpan.FromSeconds(RectAnimationDuration);
                        Storyboard.SetTarget(animationWidthDouble, BorderAnimationChoose);
                        Storyboard.SetTargetProperty(animationWidthDouble, new PropertyPath(WidthProperty));
                        break;
                    default:
                        break;
                }
            }
            else
            {
                switch (stepItemModelType)
                {
                    case StepItemModelType.NextStep:
                        // The unchosen colours are set at once, underneath the still full overlay,
                        // so they are revealed as the overlay shrinks.
                        BorderShow.Background = BorderNotChooseBg;
                        TextblockShow.Foreground = TextBlockNotChooseBg;
                        BorderAnimationChoose.HorizontalAlignment = HorizontalAlignment.Right;
                        animationWidthDouble = new DoubleAnimation(UCCustomWidth, 0, new Duration(TimeSpan.FromSeconds(BorderAnimationDuration)));
                        Storyboard.SetTarget(animationWidthDouble, BorderAnimationChoose);
                        Storyboard.SetTargetProperty(animationWidthDouble, new PropertyPath(WidthProperty));
                        
                        animationLineWidthDouble = new DoubleAnimation(UCCustomLineWidth, 0, new Duration(TimeSpan.FromSeconds(RectAnimationDuration)));
                        // The box shrinks over the first 0.4 s, then the line from 0.4 s to 0.7 s,
                        // the reverse order of a BackStep selection.
                        animationLineWidthDouble.BeginTime = TimeSpan.FromSeconds(BorderAnimationDuration);
                        Storyboard.SetTarget(animationLineWidthDouble, RectangleAnimationChoose);
                        Storyboard.SetTargetProperty(animationLineWidthDouble, new PropertyPath(WidthProperty));
                        break;
                    case StepItemModelType.BackStep:
                        BorderShow.Background = BorderNotChooseBg;
                        TextblockShow.Foreground = TextBlockNotChooseBg;
                        BorderAnimationChoose.HorizontalAlignment = HorizontalAlignment.Right;
                        // Only the box overlay shrinks here; the line overlay is not animated in
                        // this case.
                        animationWidthDouble = new DoubleAnimation(UCCustomWidth, 0, new Duration(TimeSpan.FromSeconds(BorderAnimationDuration)));
                        Storyboard.SetTarget(animationWidthDouble, BorderAnimationChoose);
                        Storyboard.SetTargetProperty(animationWidthDouble, new PropertyPath(WidthProperty));
                        break;
                    default:
                        break;
                }
            }
            Storyboard sbMain = new Storyboard();
            // A new storyboard and handler are made on each call. The handler reads stepChoosed
            // when it fires, so after quick toggles it applies whatever state is current then.
            sbMain.Completed += new EventHandler(sbMain_Completed);
            // Other steps animate nothing, which leaves both null.
            if (animationWidthDouble != null)
            {
                sbMain.Children.Add(animationWidthDouble);
            }
            if (animationLineWidthDouble != null)
            {
                sbMain.Children.Add(animationLineWidthDouble);
            }
            sbMain.Begin();            
        }
        /// <summary>
        /// 动画最后变色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sbMain_Completed(object sender, EventArgs e)
        {
            // When chosen, the box and text change to the chosen colours only after the sweep has
            // covered them.
            if (stepChoosed)
            {
                BorderShow.Background = BorderChooseBg;
                TextblockShow.Foreground = TextBlockChooseBg;
            }
            else
            {
                // On deselection only the line is recoloured here, since the box and text were set
                // before the animation began.
                LineShow.Fill = BorderNotChooseBg;
            }
            // Zero-length animations pin both overlays at width 0 and replace the storyboard's
            // held end values, so the overlays disappear once the final colours are in place.
            DoubleAnimation animationWidthDouble = new DoubleAnimation(UCCustomWidth, 0, new Duration(TimeSpan.FromSeconds(0)));            
            BorderAnimationChoose.BeginAnimation(WidthProperty, animationWidthDouble);

            DoubleAnimation animationLineWidthDouble = new DoubleAnimation(UCCustomLineWidth, 0, new Duration(TimeSpan.FromSeconds(0)));
            RectangleAnimationChoose.BeginAnimation(WidthProperty, animationLineWidthDouble);
        }
        /// <summary>
        /// Other takes the next value, 2, and matches no case in ExcuteAnimation, so the storyboard
        /// gets no children and nothing moves.
        /// </summary>
        public enum StepItemModelType
        {
            #region 移动
            NextStep = 0,
            BackStep = 1,
            #endregion
            Other
        }
        #endregion

        /// <summary>
        /// CLR wrapper over UCCustomWidthProperty, so XAML bindings and styles can set the width
        /// that the animations read when they are built.
        /// </summary>
        public double UCCustomWidth
        {
            get
            {
                return (double)GetValue(UCCustomWidthProperty);
            }
            set
            {
                SetValue(UCCustomWidthProperty, value);
            }
        }

        public double UCCustomLineWidth
        {
            get
            {
                return (double)GetValue(UCCustomLineWidthProperty);
            }
            set
            {
                SetValue(UCCustomLineWidthProperty, value);
            }
        }
        public string StrStepTitle
        {
            get
            {
                return (string)GetValue(StrStepTitleProperty);
            }
            set
            {
                SetValue(StrStepTitleProperty, value);
            }
        }
    }
}
