/*
 * Lets the user choose firmware through two header tabs: HeadTitele1 shows a list of RomEntity
 * rows and HeadTitele2 shows a local file picker. Setting RomListItemSource builds one
 * TextBlockEx_TabControlItem per entry, kept in ScrollStackPanel and in TabControlItemLists at the
 * same time. A header click, a row click or a file dialog each builds a new
 * CurrentTabChooseContent and assigns it to currentTabChooseContent. That setter raises
 * RomChooseChangeEvent with null sender and args, so listeners must read the property to learn the
 * choice. TxtCurrent holds the active header, and ExecuteRectAnimation slides an indicator
 * rectangle and cross-fades the list and local panels.
 */
using evritra.mivenor.service.evrirex.rescue.Entity;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    /// <summary>
    /// TabControl_RomChoose.xaml 的交互逻辑
    /// </summary>
    public partial class TabControl_RomChoose : UserControl
    {

        /// <summary>
        /// Defaults to empty, but InitializeResource overwrites it with a fixed English prompt at
        /// construction.
        /// </summary>
        public static readonly DependencyProperty StrChooseFolderTipProperty =
                     DependencyProperty.Register("StrChooseFolderTip", typeof(string), typeof(TabControl_RomChoose), new PropertyMetadata(string.Empty));
        public string StrChooseFolderTip
        {
            get { return (string)GetValue(StrChooseFolderTipProperty); }
            set { SetValue(StrChooseFolderTipProperty, value); }
        }
        /// <summary>
        /// Raised with null sender and null args on every assignment to currentTabChooseContent,
        /// even when the content is the same.
        /// </summary>
        public event EventHandler RomChooseChangeEvent;
        public TabControl_RomChoose()
        {
            InitializeComponent();
            InitializeResource();
        }
        /// <summary>
        /// Both headers share one set of handlers, which tell the tabs apart by the sender's Name.
        /// Setting TxtCurrent to HeadTitele1 makes the list tab count as active from the start.
        /// </summary>
        private void InitializeResource()
        {
            HeadTitele1.MouseDown += HeadTitele_MouseDown;
            HeadTitele2.MouseDown += HeadTitele_MouseDown;
            HeadTitele1.MouseUp += HeadTitele_MouseUp;
            HeadTitele2.MouseUp += HeadTitele_MouseUp;
            HeadTitele1.MouseLeave += HeadTitele_MouseLeave;
            HeadTitele2.MouseLeave += HeadTitele_MouseLeave;
            Loaded += TabControl_RomChoose_Loaded;
            TxtCurrent = HeadTitele1;

            StrChooseFolderTip = "Please choose the firmware in local disk.";
        }
        /// <summary>
        /// Compared by reference in HeadTitele_MouseDown to detect a click on the tab that is
        /// already active.
        /// </summary>
        TextBlock TxtCurrent;
        /// <summary>
        /// The panel and TabControlItemLists are cleared together so they always list the same
        /// rows; a null list leaves both empty. Each row shows Operator on top and downloadFileName
        /// below.
        /// </summary>
        private void SetTabControlSource(List<RomEntity> listTarget)
        {
            ScrollStackPanel.Children.Clear();
            TabControlItemLists.Clear();
            if (listTarget == null)
            {
                return;
            }
            foreach (RomEntity item in listTarget)
            {
                TextBlockEx_TabControlItem itemTemp = new TextBlockEx_TabControlItem(item.Operator, item.downloadFileName, item);
                // Subscribing here lets a row click enforce single selection and report the chosen
                // entity.
                itemTemp.ItemClickEvent += itemTemp_ItemClickEvent;
                ScrollStackPanel.Children.Add(itemTemp);
                TabControlItemLists.Add(itemTemp);
            }

        }
        /// <summary>
        /// Clears row selection and the local path, then simulates a press and release on the first
        /// header. If HeadTitele1 is already active, MouseDown returns early, so no animation and
        /// no change event follow. Passing null args is fine because neither handler reads e.
        /// </summary>
        public void ResetUI()
        {
            foreach (TextBlockEx_TabControlItem titem in TabControlItemLists)
            {
                titem.IsItemChoosen = false;
            }
            TxbLocalFile.Text = null;

            HeadTitele_MouseDown(HeadTitele1, null);
            HeadTitele_MouseUp(HeadTitele1, null);
        }
        /// <summary>
        /// Flag 0 (local tab) slides the indicator from 0 to 30 + HeadTitele1.ActualWidth in 0.3s,
        /// for example 0 to 110 when the width is 80. It also fades the list from 1 to 0 in 0.1s
        /// and fades the local panel in from 0.1s to 0.3s. Flag 1 plays the reverse, and the list
        /// fade-in waits 0.1s.
        /// </summary>
        private void ExecuteRectAnimation(int ExeFlag)
        {
            DoubleAnimation animationY1 = null;
            DoubleAnimation animationOpacity1 = null;
            DoubleAnimation animationX1 = null;
            switch (ExeFlag)
            {
                case 0:
                    animationX1 = new DoubleAnimation(0, 30 + HeadTitele1.ActualWidth, TimeSpan.FromSeconds(.3));
                    animationY1 = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(.1));
                    animationOpacity1 = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(.2));
                    animationOpacity1.BeginTime = TimeSpan.FromSeconds(0.1);
                    break;
                case 1:
                     animationX1 = new DoubleAnimation(30+HeadTitele1.ActualWidth, 0, TimeSpan.FromSeconds(.3));
                    animationY1 = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(.1));
                    animationOpacity1 = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(.2));
                    animationY1.BeginTime = TimeSpan.FromSeconds(0.1);
                    break;
                default:
                    break;
            }

            Storyboard.SetTarget(animationX1, RectangleMoveAnimation);
           
            // A new TranslateTransform is set on each run; because every From value is explicit,
            // each run starts from a fixed position.
            RectangleMoveAnimation.RenderTransform = new TranslateTransform();
            // In the path, "(0).(1)" refers to the array entries in order: RenderTransform, then
            // TranslateTransform.X.
            Storyboard.SetTargetProperty(animationX1, new PropertyPath("(0).(1)", new DependencyProperty[] { Rectangle.RenderTransformProperty, TranslateTransform.XProperty }));
            Storyboard.SetTarget(animationY1, SorollRomList);
            Storyboard.SetTarget(animationOpacity1, LoaclChoosePanel);
            Storyboard.SetTargetProperty(animationY1, new PropertyPath(UIElement.OpacityProperty));
            Storyboard.SetTargetProperty(animationOpacity1, new PropertyPath(UIElement.OpacityProperty));
            Storyboard storyboard = new Storyboard()
            {
                Children = { animationX1, animationY1, animationOpacity1 }
            };
            storyboard.Begin();
        }
        /// <summary>
        /// The pressed colour is applied before the early return, so clicking the active tab still
        /// flashes until MouseUp or MouseLeave clears it.
        /// </summary>
        private void HeadTitele_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CurrentTabChooseContent content = new CurrentTabChooseContent();
            TextBlock txb = sender as TextBlock;
            txb.Background = new SolidColorBrush(Color.FromRgb(0xA4, 0xB6, 0xF5));
            if (TxtCurrent == txb)
            {
                return;
            }

            TxtCurrent = txb;

            TextBlock txbOther = null;
            txb.FontWeight = FontWeights.Medium;
            txb.Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
            // The tab is chosen by the element names declared in XAML; renaming them there breaks
            // this branch.
            if (txb.Name == "HeadTitele1")
            {
                txbOther = HeadTitele2;
                LoaclChoosePanel.Visibility = Visibility.Collapsed;
                ExecuteRectAnimation(1);
                content.CurrentRomChooseType = RomChooseType.RomList;
                // FindAll returns an empty list when no row is chosen, and then the reported
                // object is null. Otherwise the first chosen row in display order is reported.
                List<TextBlockEx_TabControlItem> lists = TabControlItemLists.FindAll((f) => f.IsItemChoosen == true);
                if (lists != null && lists.Count > 0)
                {
                    content.CurrentChooseObject = lists[0].ItemContent;
                }
                else
                {
                    content.CurrentChooseObject = null;
                }
            }
            else if (txb.Name == "HeadTitele2")
            {
                txbOther = HeadTitele1;
                // Switching to the local tab reports LocalRom with a null object, even if
                // TxbLocalFile still shows a previously chosen path.
                ExecuteRectAnimation(0);
                LoaclChoosePanel.Visibility = Visibility.Visible;
                content.CurrentRomChooseType = RomChooseType.LocalRom;
                content.CurrentChooseObject = null;
            }
            txbOther.FontWeight = FontWeights.Normal;
            txbOther.Foreground = new SolidColorBrush(Color.FromRgb(0x7f, 0x7f, 0x7f));
            // Assigning the property, not the field, is what raises RomChooseChangeEvent.
            currentTabChooseContent = content;
        }
        /// <summary>
        /// Releasing or leaving a header clears the pressed highlight set in MouseDown.
        /// </summary>
        private void HeadTitele_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock txb = sender as TextBlock;
            txb.Background = new SolidColorBrush(Colors.Transparent);
        }
        private void HeadTitele_MouseLeave(object sender, MouseEventArgs e)
        {
            TextBlock txb = sender as TextBlock;
            txb.Background = new SolidColorBrush(Colors.Transparent);
        }
        private List<TextBlockEx_TabControlItem> TabControlItemLists = new List<TextBlockEx_TabControlItem>();
        private double HeadTitleMarginLength = 30;
        /// <summary>
        /// If the dialog is cancelled, the text box is left as it was, but a LocalRom change is
        /// still raised with an empty-string path.
        /// </summary>
        private void imageFolderChoose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = "c:\\";
            // The filter has the form "description|pattern", and the pattern is the single file
            // name from CommonHelper.MbnFileName.
            dlg.Filter = "evritra.mivenor.service.evrirex.rescue File|" + Business.CommonHelper.MbnFileName;
            dlg.RestoreDirectory = true;
            dlg.FileName = Business.CommonHelper.MbnFileName;
            dlg.FilterIndex = 1;
            string filePath = "";
            if (dlg.ShowDialog().Value)
            {
                TxbLocalFile.Text = filePath = dlg.FileName;
            }
            CurrentTabChooseContent content = new CurrentTabChooseContent();
            content.CurrentRomChooseType = RomChooseType.LocalRom;
            content.CurrentChooseObject = filePath;
            currentTabChooseContent = content;
        }
        /// <summary>
        /// 当前Tab选择对象类型
        /// </summary>
        public enum RomChooseType
        {
            RomList,
            LocalRom,
            Other
        }
        /// <summary>
        /// Holds a RomEntity for RomList, and for LocalRom either a file path string or null.
        /// </summary>
        public class CurrentTabChooseContent
        {
            public RomChooseType CurrentRomChooseType { get; set; }
            public object CurrentChooseObject { get; set; }
        }
        public CurrentTabChooseContent currentTabChooseContent
        {
            get { return _currentTabChooseContent; }
            set
            {
                _currentTabChooseContent = value;
                if (RomChooseChangeEvent != null)
                {
                    RomChooseChangeEvent.Invoke(null, null);
                }
            }

        }
        CurrentTabChooseContent _currentTabChooseContent;

        private void TabControl_RomChoose_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps a single selection: every chosen row is cleared, then the sender is set again. The
        /// sender already set itself chosen in its MouseDown, so its animation plays again.
        /// </summary>
        private void itemTemp_ItemClickEvent(object sender, EventArgs e)
        {
            TextBlockEx_TabControlItem txItemCurrent = sender as TextBlockEx_TabControlItem;
            List<TextBlockEx_TabControlItem> lists = TabControlItemLists.FindAll((f) => f.IsItemChoosen == true);
            foreach (TextBlockEx_TabControlItem itemOther in lists)
            {
                itemOther.IsItemChoosen = false;
            }
            txItemCurrent.IsItemChoosen = true;
            CurrentTabChooseContent content = new CurrentTabChooseContent();
            content.CurrentRomChooseType = RomChooseType.RomList;
            content.CurrentChooseObject = txItemCurrent.ItemContent;
            currentTabChooseContent = content;
        }
        private object _romListItemSource;
#pragma warning disable 067
        /// <summary>
        /// Any value that is not a List&lt;RomEntity&gt; casts to null, which clears the rows while
        /// the raw value is still stored.
        /// </summary>
        public object RomListItemSource
#pragma warning restore 067
        {
            get { return _romListItemSource; }
            set
            {
                _romListItemSource = value;
                List<RomEntity> romLists = value as List<RomEntity>;
                SetTabControlSource(romLists);
            }
        }
    }

}
