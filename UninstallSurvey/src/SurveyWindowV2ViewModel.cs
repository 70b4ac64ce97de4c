/*
 * View model for a survey window: each bound string and visibility flag raises PropertyChanged
 * through OnPropertyChanged when its value actually changes. The constructor wires three commands:
 * two toggle sub-question visibility from a boolean parameter, and the submit command walks
 * ComplexItem, ItemList and LastQuestionItem to build a comma-separated id string. Validation
 * stops at the first failed check and copies one of the VerifyError_ texts into VerifyErrorText. A
 * passing submission posts one record on a background task, swaps in the thanks view, waits three
 * seconds and raises CloseWindows. ComplexItem, ItemList, LastQuestionItem and the message texts
 * must be set by the caller before submit runs, because the handler reads them directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace UninstallSurvey
{
    /// <summary>
    /// Every setter below returns early when the new value equals the stored one, so bindings are
    /// notified only on real changes; strings compare by content, objects by reference.
    /// </summary>
    public class SurveyWindowV2ViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Raised with the property name passed as a string literal, so renaming a property also
        /// means renaming its literal or the binding stops refreshing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised from inside the submission task with a null sender and null args, so a handler
        /// runs on that task's thread rather than the UI thread.
        /// </summary>
        public event EventHandler<RoutedEventArgs> CloseWindows;

        /// <summary>
        /// The parameter goes through Convert.ToBoolean, so a bool or a "true"/"false" string
        /// works, a null parameter yields false, and any other string throws.
        /// </summary>
        public ReplayCommand FirstQuestionCommand { get; set; }

        public ReplayCommand GrandsonQuestionCommand { get; set; }

        public ReplayCommand BtnSubmitCommand { get; set; }

        #region 提示
        /// <summary>
        /// Set by the caller; the submit handler copies one of these into VerifyErrorText when a
        /// check fails.
        /// </summary>
        public string VerifyError_chooseReason { get; set; }

        public string VerifyError_chooseWhy { get; set; }

        public string VerifyError_chooseWhich { get; set; }

        public string VerifyError_enterOther { get; set; }

        public string VerifyError_unsupportedDevice { get; set; }

        public string VerifyError_invalidIMEI { get; set; }

        public string VerifyError_invalidSN { get; set; }

        #endregion

        /// <summary>
        /// Initialised to empty so bound text shows blank instead of null before the caller fills
        /// it in.
        /// </summary>
        private string _SurveyTitle = string.Empty;
        private string _SurveySubTitle = string.Empty;
        private string _QuestionTitle = string.Empty;
        private string _BtnSubmitText = string.Empty;
        private string _TextBoxTips = string.Empty;

        /// <summary>
        /// Sent as qId on the posted record; it raises no change notification.
        /// </summary>
        public string Id { get; set; }
        public string SurveyTitle
        {
            get { return this._SurveyTitle; }
            set
            {
                if (this._SurveyTitle == value)
                {
                    return;
                }
                this._SurveyTitle = value;
                this.OnPropertyChanged("SurveyTitle");
            }
        }
        public string SurveySubTitle
        {
            get { return this._SurveySubTitle; }
            set
            {
                if (this._SurveySubTitle == value)
                {
                    return;
                }
                this._SurveySubTitle = value;
                this.OnPropertyChanged("SurveySubTitle");
            }
        }
        public string QuestionTitle
        {
            get { return this._QuestionTitle; }
            set
            {
                if (this._QuestionTitle == value)
                {
                    return;
                }
                this._QuestionTitle = value;
                this.OnPropertyChanged("QuestionTitle");
            }
        }

        public string BtnSubmitText
        {
            get { return this._BtnSubmitText; }
            set
            {
                if (this._BtnSubmitText == value)
                {
                    return;
                }
                this._BtnSubmitText = value;
                this.OnPropertyChanged("BtnSubmitText");
            }
        }
        public string TextBoxTips
        {
            get { return this._TextBoxTips; }
            set
            {
                if (this._TextBoxTips == value)
                {
                    return;
                }
                this._TextBoxTips = value;
                this.OnPropertyChanged("TextBoxTips");
            }
        }

        /// <summary>
        /// Root of the compound question: submit reads its ItemChild list, its ItemFirstChild with
        /// the ItemFirstGrandson options, its ItemLastChild, and its IMEI, SN and device-name text.
        /// </summary>
        private ComplexItem _ComplexItem;
        public ComplexItem ComplexItem
        {
            get { return this._ComplexItem; }
            set
            {
                if (this._ComplexItem == value)
                {
                    return;
                }
                this._ComplexItem = value;
                this.OnPropertyChanged("ComplexItem");
            }
        }

        /// <summary>
        /// Flat options; each selected item adds its Id, whether or not the compound question is
        /// selected.
        /// </summary>
        private ObservableCollection<QuestionItem> _ItemList;
        public ObservableCollection<QuestionItem> ItemList
        {
            get { return this._ItemList; }
            set
            {
                if (this._ItemList == value)
                {
                    return;
                }
                this._ItemList = value;
                this.OnPropertyChanged("ItemList");
            }
        }

        /// <summary>
        /// Free-text option: when selected, its ItemTextBoxText must not be blank and is appended
        /// after a colon.
        /// </summary>
        private QuestionItem _LastQuestionItem;
        public QuestionItem LastQuestionItem
        {
            get { return this._LastQuestionItem; }
            set
            {
                if (this._LastQuestionItem == value)
                {
                    return;
                }
                this._LastQuestionItem = value;
                this.OnPropertyChanged("LastQuestionItem");
            }
        }

        /// <summary>
        /// Starts collapsed and is changed only through FirstQuestionCommand.
        /// </summary>
        private Visibility _FirstQuestionVisibility = Visibility.Collapsed;
        public Visibility FirstQuestionVisibility
        {
            get { return this._FirstQuestionVisibility; }
            set
            {
                if (this._FirstQuestionVisibility == value)
                {
                    return;
                }
                this._FirstQuestionVisibility = value;
                this.OnPropertyChanged("FirstQuestionVisibility");
            }
        }

        private Visibility _GrandsonQuestionVisibility = Visibility.Collapsed;
        public Visibility GrandsonQuestionVisibility
        {
            get { return this._GrandsonQuestionVisibility; }
            set
            {
                if (this._GrandsonQuestionVisibility == value)
                {
                    return;
                }
                this._GrandsonQuestionVisibility = value;
                this.OnPropertyChanged("GrandsonQuestionVisibility");
            }
        }

        /// <summary>
        /// Cleared at the start of each submit, then set to at most one message, since every failed
        /// check returns at once.
        /// </summary>
        private string _VerifyErrorText;
        public string VerifyErrorText
        {
            get { return this._VerifyErrorText; }
            set
            {
                if (this._VerifyErrorText == value)
                {
                    return;
                }
                this._VerifyErrorText = value;
                this.OnPropertyChanged("VerifyErrorText");
            }
        }

        private string _SubmitThanksText;
        public string SubmitThanksText
        {
            get { return this._SubmitThanksText; }
            set
            {
                if (this._SubmitThanksText == value)
                {
                    return;
                }
                this._SubmitThanksText = value;
                this.OnPropertyChanged("SubmitThanksText");
            }
        }

        /// <summary>
        /// Set to false just before posting and never set back to true in this class, so one window
        /// can submit once.
        /// </summary>
        private bool _BtnSumbitEnabled = true;
        public bool BtnSumbitEnabled
        {
            get { return this._BtnSumbitEnabled; }
            set
            {
                if (this._BtnSumbitEnabled == value)
                {
                    return;
                }
                this._BtnSumbitEnabled = value;
                this.OnPropertyChanged("BtnSumbitEnabled");
            }
        }

        /// <summary>
        /// Left at the enum default, Visible, so the questions show at first while the thanks panel
        /// starts collapsed.
        /// </summary>
        private Visibility _QuestionsVisibility;
        public Visibility QuestionsVisibility
        {
            get { return this._QuestionsVisibility; }
            set
            {
                if (this._QuestionsVisibility == value)
                {
                    return;
                }
                this._QuestionsVisibility = value;
                this.OnPropertyChanged("QuestionsVisibility");
            }
        }

        private Visibility _ThanksVisibility = Visibility.Collapsed;
        public Visibility ThanksVisibility
        {
            get { return this._ThanksVisibility; }
            set
            {
                if (this._ThanksVisibility == value)
                {
                    return;
                }
                this._ThanksVisibility = value;
                this.OnPropertyChanged("ThanksVisibility");
            }
        }

        /// <summary>
        /// Only the commands are created here; the texts, items and Id are assigned afterwards by
        /// whoever builds the window.
        /// </summary>
        public SurveyWindowV2ViewModel()
        {
            FirstQuestionCommand = new ReplayCommand(FirstQuestionCommandHandler);
            GrandsonQuestionCommand = new ReplayCommand(GrandsonQuestionCommandHandler);
            BtnSubmitCommand = new ReplayCommand(BtnSubmitCommandHandler);
        }

        private void FirstQuestionCommandHandler(object parameter)
        {
            bool isShow = Convert.ToBoolean(parameter);
            FirstQuestionVisibility = isShow ? Visibility.Visible : Visibility.Collapsed;
        }
        private void GrandsonQuestionCommandHandler(object parameter)
        {
            bool isShow = Convert.ToBoolean(parameter);
            GrandsonQuestionVisibility = isShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Collects ids in a fixed order: compound root, its selected children, first child and
        /// grandsons, last child, then ItemList, then LastQuestionItem. For example, root "A" with
        /// child "B", list item "C", and the other option "D" with text "x" give "A,B,C,D:x".
        /// </summary>
        private void BtnSubmitCommandHandler(object parameter)
        {
            string ids = string.Empty;
            VerifyErrorText = string.Empty;
            bool hasChecked = false;
            // The compound children are read only when the root is selected; selected children
            // under an unselected root add nothing.
            if(ComplexItem.IsSelected)
            {
                hasChecked = false;
                ids += ComplexItem.Id + ",";
                foreach (var item in ComplexItem.ItemChild)
                {
                    if (item.IsSelected)
                    {
                        hasChecked = true;
                        ids += item.Id + ",";
                    }
                }
                // With only the root selected and no child, first child or last child chosen, the
                // chooseWhy message is shown.
                if(hasChecked == false && ComplexItem.ItemFirstChild.IsSelected == false
                    && ComplexItem.ItemLastChild.IsSelected == false)
                {
                    VerifyErrorText = VerifyError_chooseWhy;
                    return;
                }
                // Choosing the first child requires at least one of its grandson options,
                // otherwise the chooseWhich message is shown.
                if(ComplexItem.ItemFirstChild.IsSelected)
                {
                    hasChecked = false;
                    ids += ComplexItem.ItemFirstChild.Id + ",";
                    foreach (var item in ComplexItem.ItemFirstChild.ItemFirstGrandson)
                    {
                        if (item.IsSelected)
                        {
                            hasChecked = true;
                            ids += item.Id + ",";
                        }
                    }
                    if(hasChecked == false)
                    {
                        VerifyErrorText = VerifyError_chooseWhich;
                        return;
                    } 
                }
                // Any one of the three device fields being non-blank is enough; the last child's
                // id is added only after this check passes.
                if(ComplexItem.ItemLastChild.IsSelected)
                {
                    if(string.IsNullOrWhiteSpace(ComplexItem.txtIMEINum)
                        && string.IsNullOrWhiteSpace(ComplexItem.txtSNNum)
                        && string.IsNullOrWhiteSpace(ComplexItem.txtDeviceName))
                    {
                        VerifyErrorText = VerifyError_unsupportedDevice;
                        return;
                    }
                    ids += ComplexItem.ItemLastChild.Id + ",";
                }
            }
            foreach (var item in ItemList)
            {
                if (item.IsSelected)
                {
                    ids += item.Id + ",";
                }
            }

            string otherText = string.Empty;
            // The free text is taken only when this option is selected; its id is added before the
            // blank check, but a blank text returns before anything is posted.
            if(LastQuestionItem.IsSelected)
            {
                ids += LastQuestionItem.Id + ",";
                otherText = LastQuestionItem.ItemTextBoxText;
                if(string.IsNullOrWhiteSpace(otherText))
                {
                    VerifyErrorText = VerifyError_enterOther;
                    return;
                }
            }

            // Empty only when nothing was selected anywhere, because every selected item appends
            // an id followed by a comma.
            if (string.IsNullOrEmpty(ids))
            {
                VerifyErrorText = VerifyError_chooseReason;
                return;
            }

            // Each id was written with a trailing comma, so trimming removes only the final
            // separator: "A,B," becomes "A,B".
            ids = ids.TrimEnd(',');
            if (!string.IsNullOrEmpty(otherText))
            {
                ids += ":" + otherText;
            }

            // The device fields are copied from ComplexItem even when its last child was not
            // chosen, so they may be empty or null in the record.
            var _postData = new SurveyPostAnswerModel();
            var records = new List<SurveyRecord>();
            records.Add(new SurveyRecord {
                imei = ComplexItem.txtIMEINum,
                sn = ComplexItem.txtSNNum,
                productName = ComplexItem.txtDeviceName,
                qId = Id,
                result = ids
            });
            _postData.records = records;

            // Submission runs as a task so the server call doesn't hold up the command. The button
            // is disabled before the task starts, so a second click cannot post again.
            BtnSumbitEnabled = false;
            Task.Factory.StartNew(() =>
            {
                var response = CommonBLL.Instance.PostAnswer(_postData);
                // The thanks panel replaces the questions whatever the response, so a failed or
                // null response still ends the survey.
                ThanksVisibility = Visibility.Visible;
                QuestionsVisibility = Visibility.Collapsed;
                // The server's desc becomes the thanks text only when the response exists and its
                // code equals this exact string; otherwise a fixed English message is used.
                if (response != null && response.code == "0000")
                {
                    SubmitThanksText = response.desc;
                }
                else
                {
                    SubmitThanksText = "Thanks for completing this survey!";
                }
                // Holds the thanks message on screen for three seconds before the window is asked
                // to close.
                Thread.Sleep(3000);
                CloseWindows(null, null);
            });
        }

        /// <summary>
        /// CallerMemberName would supply the caller's name, but the setters pass their names
        /// explicitly, so the default is not used by the code shown.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
