/*
 * Provides a text box that works either as a model-name picker or as a two-digit hardware-code
 * field, depending on TextBlockExInputType. In picker mode, each text change starts a background
 * lookup through BrickFlashWebService. The lookup fills a popup with one
 * TextBlockEx_ModelScrollItem per result and keeps the results in ValidateSource. Closing the
 * popup matches the text against those results and sets IsPassValidate and ChooseContent. In code
 * mode, the text is checked with CommonHelper.CheckHwCode against ChooseContent, so a model needs
 * to be chosen first. Template parts are found in the Loaded handler, so members that use them
 * need the control to have loaded.
 */
using evritra.mivenor.service.evrirex.rescue.Business;
using evritra.mivenor.service.evrirex.rescue.Entity;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Unity;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
    public partial class TextBlockEx_BrickDeviceInfo : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// popUp is found in the Loaded handler, so calling this before the control has loaded
        /// meets a null field.
        /// </summary>
        public void HidePopup()
        {
            popUp.IsOpen = false;
        }

        StackPanel scrollStackPanel;
        Popup popUp;
        Image imageSearch;
        private bool isPassValidate = false;
        BrickFlashWebService brickFlashWebService;
        public event EventHandler ComboxContentChanged;
        public event EventHandler ValidateChangeEvent;
        public event EventHandler NetWorkStatusEvent;
        /// <summary>
        /// Each set replays the check-image animation and raises ValidateChangeEvent, even when the
        /// value is unchanged; the new value is boxed as the sender and the arguments are null.
        /// </summary>
        public bool IsPassValidate
        {
            get
            {
                return isPassValidate;
            }
            set
            {
                isPassValidate =  value;
                ExecuteAnimationByPass();
                if (ValidateChangeEvent != null)
                {
                    ValidateChangeEvent(IsPassValidate, null);
                }
            }
        }

        /// <summary>
        /// In picker mode this holds the chosen entry. Code mode reads it back as the entity to
        /// check the hardware code against. A failed match later leaves its last value in place.
        /// </summary>
        public object ChooseContent { get; set; }

        public string TextBoxValue { get { return this.TextBoxTarget.Text; } set { this.TextBoxTarget.Text = value; } }


        /// <summary>
        /// Holds the results of the latest applied lookup, and popUp_Closed matches the typed text
        /// against it. Each applied lookup replaces the contents rather than adding to them.
        /// </summary>
        List<ModelNameEntity> ValidateSource = new List<ModelNameEntity>();

        public TextBlockEx_BrickDeviceInfo()
        {
            InitializeComponent();
            InitializeResource();
            // Starts collapsed: no lookup is running yet.
            IsLoading = Visibility.Collapsed;
        }

        void InitializeResource()
        {
            Loaded += TextBlockEx_BrickDeviceInfo_Loaded;
        }

        void TextBlockEx_BrickDeviceInfo_Loaded(object sender, RoutedEventArgs e)
        {
            // The service is created once and reused across repeated loads.
            if (brickFlashWebService == null) { brickFlashWebService = new BrickFlashWebService(); }
            // The template has to contain BorderMain, PopScrollItems and ScrollStackPanel; only
            // PART_image is checked for null before use.
            var borderMain = this.TextBoxTarget.Template.FindName("BorderMain", this.TextBoxTarget) as Border;
            // Loaded runs again each time the control is shown, so a handler is removed before it
            // is added.
            borderMain.MouseDown -= borderMain_MouseDown;
            borderMain.MouseDown += borderMain_MouseDown;
            this.TextBoxTarget.TextChanged -= TextBoxTarget_TextChanged;
            this.TextBoxTarget.TextChanged += TextBoxTarget_TextChanged;
            popUp = TextBoxTarget.Template.FindName("PopScrollItems", this.TextBoxTarget) as Popup;
            popUp.Closed -= popUp_Closed;
            popUp.Closed += popUp_Closed;
            scrollStackPanel = TextBoxTarget.Template.FindName("ScrollStackPanel", this.TextBoxTarget) as StackPanel;
            imageSearch = TextBoxTarget.Template.FindName("PART_image", this.TextBoxTarget) as Image;
            if (imageSearch != null)
            {
                // Binding to this control lets a host-set ImageVisibility show or hide the search
                // image inside the TextBox template.
                Binding bindingVisible = new Binding();
                bindingVisible.Source = this;
                bindingVisible.Path = new PropertyPath("ImageVisibility");
                imageSearch.SetBinding(Image.VisibilityProperty, bindingVisible);
            }

            // The placeholder shown while the box is empty depends on the input type.
            switch (this.TextBlockExInputType)
            {
                case TextBlockExType.ComboxType:
                    this.txbNullText.Text = "Model Name";
                    break;
                case TextBlockExType.NumberEdit:
                    this.txbNullText.Text = "Hardware code";
                    break;
                default:
                    break;
            }

        }

        void borderMain_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        void popUp_Closed(object sender, EventArgs e)
        {
            // The typed text is trimmed and lowercased and compared with each lowercased model
            // name, and the first hit wins; e.g. typed " ab12 " matches a model named "AB12".
            var d = this.ValidateSource.Find(r => r.ModelName.ToLower() == this.TextBoxTarget.Text.Trim().ToLower());
            if (d != null)
            {
                this.IsPassValidate = true;
                this.ChooseContent = d;
            }
            else
            {
                this.IsPassValidate = false;
            }
            // This is raised after every close, matched or not, with a null sender and null
            // arguments, so listeners read IsPassValidate and ChooseContent themselves.
            if (this.ComboxContentChanged != null)
            {
                ComboxContentChanged.Invoke(null, null);
            }
        }

        void TextBoxTarget_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The placeholder hides as soon as the box holds one character, spaces included.
                this.txbNullText.Visibility = this.TextBoxTarget.Text.Length >= 1 ? Visibility.Collapsed : Visibility.Visible;
                // The flag is true only while a popup item writes its text into the box, so that
                // write does not start another lookup.
                if (IsContentSelected)
                    return;
                // The worker runs the lookup off the UI thread. It is started from the UI thread,
                // so RunWorkerCompleted comes back there, and runningLookups is only changed on
                // that thread.
                var lookupWorker = new BackgroundWorker();
                if (this.TextBlockExInputType == TextBlockExType.ComboxType)
                {
                    // The indicator shows while any lookup is running; each start is paired with
                    // its completion.
                    runningLookups++;
                    ShowLoading();
                    lookupWorker.DoWork += (s, e1) =>
                    {
                        QueryAndSetItems();
                    };
                    lookupWorker.RunWorkerCompleted += (s, e1) =>
                    {
                        runningLookups--;
                        ShowLoading();
                    };
                    lookupWorker.RunWorkerAsync();
                }
                else if (this.TextBlockExInputType == TextBlockExType.NumberEdit)
                {
                    int num = 0;
                    // Only whole numbers from 0 to 99 reach the hardware-code check. For example,
                    // "07" parses to 7 and is passed on as the trimmed text "07", while "100",
                    // "-1" or "ab" fail at once.
                    if (int.TryParse(this.TextBoxTarget.Text.Trim(), out num) && num >= 0 && num < 100)
                    {
                        // If ChooseContent holds no ModelNameEntity, the "as" cast passes null.
                        var flag = CommonHelper.CheckHwCode(this.ChooseContent as ModelNameEntity, this.TextBoxTarget.Text.Trim());
                        if (flag)
                        {
                            this.IsPassValidate = true;
                        }
                        else
                        {
                            this.IsPassValidate = false;
                        }
                    }
                    else
                    {
                        this.IsPassValidate = false;
                    }
                }
            }
            catch
            {
                // Any exception during the change handling hides the loading indicator.
                IsLoading = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Counts lookups that have started but not yet completed.
        /// </summary>
        private int runningLookups = 0;

        void ShowLoading()
        {
            // With two lookups in flight the count is 2. The first completion drops it to 1, and
            // the indicator stays visible until the second also completes.
            IsLoading = runningLookups > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        private void QueryAndSetItems()
        {
            string strTempInput = "";
            // This runs on the worker thread while the TextBox belongs to the UI thread, so the
            // text is read through the dispatcher; Invoke blocks until the read is done.
            this.Dispatcher.Invoke(new Action(() =>
            {
                strTempInput = this.TextBoxTarget.Text.Trim();
            }));
            // GetDevicesEx takes the query, a results callback and a failure callback. Both
            // callbacks pass through the dispatcher before touching the control.
            brickFlashWebService.GetDevicesEx(strTempInput, items =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A lookup for text that has since changed is stale; a later lookup shows
                    // its own results.
                    if (strTempInput != this.TextBoxTarget.Text.Trim())
                        return;
                    // The list and ValidateSource are cleared together, so popup rows and
                    // validation data stay in step.
                    this.scrollStackPanel.Children.Clear();
                    ValidateSource.Clear();
                    if (items != null && items.Count() > 0)
                    {
                        foreach (var item in items)
                        {
                            TextBlockEx_ModelScrollItem itemTemp = new TextBlockEx_ModelScrollItem(item.ModelName, item);
                            itemTemp.ChooseTextEvent += UIitemTemp_ChooseTextEvent;
                            this.scrollStackPanel.Children.Add(itemTemp);
                            ValidateSource.Add(item);
                        }
                    }
                    // The popup opens only when there is at least one result. A null or empty
                    // result closes it, and closing an open popup runs popUp_Closed.
                    if (items != null && items.Count() > 0)
                    {
                        popUp.IsOpen = true;
                    }
                    else
                    {
                        popUp.IsOpen = false;
                    }
                }));
            }, o =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (this.NetWorkStatusEvent != null)
                    {
                        // The failure value is passed on as the sender.
                        NetWorkStatusEvent(o, null);
                    }
                }));
            });
        }

        void UIitemTemp_ChooseTextEvent(object sender, EventArgs e)
        {
            // The flag brackets the text write, so TextBoxTarget_TextChanged returns before
            // starting a lookup for the chosen name.
            IsContentSelected = true;
            TextBlockEx_ModelScrollItem itemTemp = sender as TextBlockEx_ModelScrollItem;
            this.TextBoxTarget.Text = itemTemp.StrContent;
            this.ChooseContent = itemTemp.ItemContent;
            // Closing the popup raises Closed. popUp_Closed then matches the new text against
            // ValidateSource and sets IsPassValidate and ChooseContent from the first match.
            popUp.IsOpen = false;
            IsContentSelected = false;
        }

        private bool IsContentSelected = false;

        /// <summary>
        /// A pass fades the check image in over 0.3 s while its width changes; a fail drops its
        /// opacity to 0 at once.
        /// </summary>
        void ExecuteAnimationByPass()
        {
            if (IsPassValidate)
            {
                DoubleAnimation doubleAnimationOpacity = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.3)));
                DoubleAnimationUsingKeyFrames doubleAnimationWidth = new DoubleAnimationUsingKeyFrames();
                // Keyframe times count from the storyboard start: the width reaches 45 at 0.3 s
                // and settles to 31 at 0.7 s, so the shrink takes 0.4 s.
                doubleAnimationWidth.KeyFrames.Add(new LinearDoubleKeyFrame(45, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3))));
                doubleAnimationWidth.KeyFrames.Add(new LinearDoubleKeyFrame(31, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.7))));
                DoubleAnimationUsingKeyFrames doubleAnimationPlus = new DoubleAnimationUsingKeyFrames();
                doubleAnimationPlus.KeyFrames.Add(new LinearDoubleKeyFrame(45, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.3))));
                doubleAnimationPlus.KeyFrames.Add(new LinearDoubleKeyFrame(31, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.7))));

                Storyboard.SetTarget(doubleAnimationOpacity, ImageAnimation);
                Storyboard.SetTarget(doubleAnimationWidth, ImageAnimation);
                Storyboard.SetTarget(doubleAnimationPlus, ImageAnimation);

                Storyboard.SetTargetProperty(doubleAnimationOpacity, new PropertyPath(Image.OpacityProperty));
                Storyboard.SetTargetProperty(doubleAnimationWidth, new PropertyPath(Image.WidthProperty));
                Storyboard.SetTargetProperty(doubleAnimationPlus, new PropertyPath(Image.WidthProperty));
                Storyboard storyboardMain = new Storyboard();
                storyboardMain.Children.Add(doubleAnimationOpacity);
                storyboardMain.Children.Add(doubleAnimationWidth);
                storyboardMain.Children.Add(doubleAnimationPlus);
                storyboardMain.Begin();
            }
            else
            {
                DoubleAnimation doubleAnimationOpacity = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0)));
                // BeginAnimation with a zero duration replaces any opacity animation still running
                // on the image.
                ImageAnimation.BeginAnimation(Image.OpacityProperty, doubleAnimationOpacity);
            }
        }


        /// <summary>
        /// Defaults to Visible; the Loaded handler binds the template's search image to it.
        /// </summary>
        public static readonly DependencyProperty ImageVisibilityProperty =
            DependencyProperty.Register("ImageVisibility", typeof(Visibility), typeof(TextBlockEx_BrickDeviceInfo),
          new PropertyMetadata(Visibility.Visible));


        public static readonly DependencyProperty IsTextReadOnlyProperty =
            DependencyProperty.Register("IsTextReadOnly", typeof(bool), typeof(TextBlockEx_BrickDeviceInfo));

        /// <summary>
        /// Defaults to ComboxType, so a control that does not set the type acts as the model-name
        /// picker.
        /// </summary>
        public static readonly DependencyProperty TextBlockExInputTypeProperty =
            DependencyProperty.Register("TextBlockExInputType", typeof(TextBlockExType), typeof(TextBlockEx_BrickDeviceInfo),
          new PropertyMetadata(TextBlockExType.ComboxType));

        public bool IsTextReadOnly
        {
            get { return (bool)this.GetValue(IsTextReadOnlyProperty); }
            set { this.SetValue(IsTextReadOnlyProperty, value); }
        }
        public TextBlockExType TextBlockExInputType
        {
            get { return (TextBlockExType)this.GetValue(TextBlockExInputTypeProperty); }
            set { this.SetValue(TextBlockExInputTypeProperty, value); }
        }

        public Visibility ImageVisibility
        {
            get { return (Visibility)this.GetValue(ImageVisibilityProperty); }
            set { this.SetValue(ImageVisibilityProperty, value); }
        }

        public void ResetUI(string defaultTitle)
        {
            // Setting the validation to passed plays the pass animation and raises
            // ValidateChangeEvent.
            IsPassValidate = true;
        }

        public enum TextBlockExType
        {
            ComboxType, NumberEdit
        }

        /// <summary>
        /// In code mode, a key goes through only when its name contains a digit and the box holds
        /// fewer than two characters; e.g. D5 or NumPad5 with text "1" goes through. Keys such as
        /// Back are swallowed, and once the text reaches two characters every key is swallowed.
        /// Other modes leave the event untouched.
        /// </summary>
        void TextBoxTarget_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.TextBlockExInputType == TextBlockExType.NumberEdit)
            {
                TextBox tb = sender as TextBox;
                if (Regex.IsMatch(e.Key.ToString(), "\\d") && tb.Text.Length < 2)
                    e.Handled = false;
                else
                    e.Handled = true;
            }
        }


        #region INotifyPropertyChanged 成员
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this,
                    new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each set raises PropertyChanged, so bound elements refresh the loading indicator.
        /// </summary>
        public Visibility IsLoading
        {
            get
            {
                return _IsLoading;
            }
            set
            {
                _IsLoading = value; OnPropertyChanged("IsLoading");
            }
        }
        Visibility _IsLoading;

        #endregion
    }
}
