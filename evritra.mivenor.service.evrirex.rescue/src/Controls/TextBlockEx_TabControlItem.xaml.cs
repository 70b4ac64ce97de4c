/*
 * Shows one selectable firmware row with a top title and a bottom title, and keeps the RomEntity
 * it stands for. The bottom title is cut to 46 characters; the full text goes in the tooltip, and
 * a separate ellipsis element is shown. On mouse down the row turns khaki, marks itself chosen and
 * raises ItemClickEvent with itself as sender. The IsItemChoosen CLR setter cross-fades
 * EllipseNotChoose and ImageChoose. WPF bindings or styles set the dependency property without
 * calling that wrapper, so a value set that way does not animate.
 */
using evritra.mivenor.service.evrirex.rescue.Entity;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// TextBlockEx_TabControlItem.xaml 的交互逻辑
    /// </summary>
    public partial class TextBlockEx_TabControlItem : UserControl
    {
        /// <summary>
        /// Defaults to false; only assignments through the IsItemChoosen wrapper play the selection
        /// animation.
        /// </summary>
        public static readonly DependencyProperty IsItemChoosenProperty =
                DependencyProperty.Register("IsItemChoosen", typeof(bool), typeof(TextBlockEx_TabControlItem), new PropertyMetadata(false));


        public static readonly DependencyProperty StrTitle_UpProperty =
                DependencyProperty.Register("StrTitle_Up", typeof(string), typeof(TextBlockEx_TabControlItem), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty StrTitle_BottomProperty =
                DependencyProperty.Register("StrTitle_Bottom", typeof(string), typeof(TextBlockEx_TabControlItem), new PropertyMetadata(string.Empty));
        public event EventHandler ItemClickEvent;
        public RomEntity ItemContent { get; set; }

        /// <summary>
        /// Longest bottom title shown before it is cut and the ellipsis element appears.
        /// </summary>
        int strlenth = 46;
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="strTitle_Up">第一列展示的标题</param>
        /// <param name="strTitle_Bottom">第二列展示的标题</param>
        /// <param name="itemObject">对象内容</param>
        public TextBlockEx_TabControlItem(string strTitle_Up, string strTitle_Bottom, RomEntity itemObject)
        {
            InitializeComponent();
            InitializeResource();
            StrTitle_Up = strTitle_Up;
            StrTitle_Bottom = SubTitleString(strTitle_Bottom);
            ItemContent = itemObject;
        }

        /// <summary>
        /// The tooltip always gets the full text. A 60-character name becomes its first 46
        /// characters with the ellipsis shown, while 46 or fewer characters hide the ellipsis. An
        /// empty string returns early and leaves the ellipsis as the XAML set it.
        /// </summary>
        private string SubTitleString(string strTitle)
        {
            txbTitle.ToolTip = strTitle;
            if (strTitle.Length < 1)
            {
                return strTitle;
            }
            if (strTitle.Length > strlenth)
            {
                txbEllipse.Visibility = Visibility.Visible;
                strTitle = strTitle.Substring(0, strlenth);
            }
            else
            {
                txbEllipse.Visibility = Visibility.Collapsed;
            }
            return strTitle;
        }

        private void InitializeResource()
        {
            MainBorder.MouseUp += MainBorder_MouseUp;
            MainBorder.MouseDown += MainBorder_MouseDown;
            MainBorder.MouseLeave += MainBorder_MouseLeave;
        }

        private void MainBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            MainBorder.Background = new SolidColorBrush(Colors.Transparent);
        }

        /// <summary>
        /// Marks itself chosen before raising ItemClickEvent, so the owner's handler sees this row
        /// already chosen; the event args are null.
        /// </summary>
        private void MainBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MainBorder.Background = new SolidColorBrush(Colors.Khaki);
            IsItemChoosen = true;
            if (ItemClickEvent != null)
            {
                ItemClickEvent(this, null);
            }
        }

        private void MainBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MainBorder.Background = new SolidColorBrush(Colors.Transparent);
        }
        /// <summary>
        /// The animation plays on every assignment, even when the value does not change.
        /// </summary>
        public bool IsItemChoosen
        {
            get { return (bool)GetValue(IsItemChoosenProperty); }
            set
            {
                SetValue(IsItemChoosenProperty, value);
                ExcuteAnimationChoosen(value);
            }
        }
        /// <summary>
        /// 执行动画选中时
        /// </summary>
        private void ExcuteAnimationChoosen(bool IsChoose)
        {
            DoubleAnimation animationOpacityUp = null;


            DoubleAnimation animationOpacityDown = null;
            if (IsChoose)
            {
                animationOpacityUp = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(.1));
                animationOpacityDown = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(.1));
            }
            else
            {
                animationOpacityUp = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(.1));
                animationOpacityDown = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(.1));
            }
            Storyboard.SetTarget(animationOpacityUp, EllipseNotChoose);
            Storyboard.SetTarget(animationOpacityDown, ImageChoose);
            Storyboard.SetTargetProperty(animationOpacityUp, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTargetProperty(animationOpacityDown, new PropertyPath(UIElement.OpacityProperty));
            Storyboard storyboard = new Storyboard()
            {
                Children = { animationOpacityUp, animationOpacityDown }
            };
            storyboard.Begin();
        }


        public string StrTitle_Up
        {
            get { return (string)GetValue(StrTitle_UpProperty); }
            set { SetValue(StrTitle_UpProperty, value); }
        }
        public string StrTitle_Bottom
        {
            get { return (string)GetValue(StrTitle_BottomProperty); }
            set { SetValue(StrTitle_BottomProperty, value); }
        }
    }
}
