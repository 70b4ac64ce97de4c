/*
 * Shows an uninstall survey window whose questions come from a bundled JSON resource first and are
 * then replaced by ones fetched through CommonBLL.Instance.GetAllQuestions on a background task.
 * LoadData turns the first message of a SurveyResponseModel into a SurveyWindowV2ViewModel, and
 * ConvertOldData carries the user's selections and typed text from the first model into the second
 * before DataContext is swapped. The text-change handlers check the IMEI and SN boxes against
 * regexes, turn the error labels and the submit button on or off, and tick the related checkboxes
 * whenever their text boxes hold text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json;

namespace UninstallSurvey
{
    public partial class SurveyWindowV2 : Window
    {
        /// <summary>
        /// Digits only; the `*` quantifier lets an empty string match, so clearing the box hides
        /// the IMEI error.
        /// </summary>
        private readonly Regex _regexIMEI = new Regex(@"^[0-9]*$");
        /// <summary>
        /// ASCII letters and digits only, and an empty string also matches here.
        /// </summary>
        private readonly Regex _regexSN = new Regex(@"^[A-Za-z0-9]*$");

        public SurveyWindowV2()
        {
            this.InitializeComponent();

            // Loading waits for Loaded, so the data is built only once the window is shown.
            Loaded += SurveyWindow_Loaded;
        }

        private void SurveyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            SurveyResponseModel _data;
            using (StreamReader reader = new StreamReader(Application.GetResourceStream(new Uri("pack://application:,,,/UninstallSurvey;component/Resource/defaultRepsone.json", UriKind.Absolute)).Stream, Encoding.UTF8))
            {
                _data = JsonConvert.DeserializeObject<SurveyResponseModel>(reader.ReadToEnd());
            }

            // The resource-based model is shown at once, so the window has content while the
            // remote questions are being fetched.
            SurveyWindowV2ViewModel _oldVMData = LoadData(_data);

            Dispatcher.Invoke(() => {
                DataContext = _oldVMData;
            });

            // LoadData and ConvertOldData run on a worker thread; only the DataContext assignment
            // is sent back through the Dispatcher.
            Task.Factory.StartNew(() => {
                SurveyResponseModel response = CommonBLL.Instance.GetAllQuestions();

                SurveyWindowV2ViewModel _newVMData = LoadData(response);

                // Copies whatever the user chose or typed on the first model, so the swap below
                // does not wipe that input.
                ConvertOldData(_newVMData, _oldVMData);

                Dispatcher.Invoke(() => {
                    DataContext = _newVMData;
                });
            });
        }

        #region Data

        /// <summary>
        /// Uses only content.msg[0]. For options [A, B, C, D], A becomes ComplexItem, B and C go
        /// into ItemList as normal items, and D becomes LastQuestionItem with a text box. Returns
        /// null when the response is null.
        /// </summary>
        private SurveyWindowV2ViewModel LoadData(SurveyResponseModel _data)
        {
            if (_data == null)
            {
                return null;
            }            

            SurveyWindowV2ViewModel _vmData = new SurveyWindowV2ViewModel
            {
                SurveyTitle = _data.content.lables.thankStr,
                SurveySubTitle = _data.content.lables.pleaseStr,
                BtnSubmitText = _data.content.lables.submit,
                VerifyError_chooseReason = _data.content.lables.chooseReason,
                VerifyError_chooseWhich = _data.content.lables.chooseWhich,
                VerifyError_chooseWhy = _data.content.lables.chooseWhy,
                VerifyError_enterOther = _data.content.lables.enterOther,
                VerifyError_unsupportedDevice = _data.content.lables.unsupportedDevice,
                VerifyError_invalidIMEI = _data.content.lables.invalidIMEI,
                VerifyError_invalidSN = _data.content.lables.invalidSN,
                QuestionTitle = "1. " + _data.content.msg[0].question,
                Id = _data.content.msg[0].id
            };

            ObservableCollection<QuestionItem> _temp_itemList = new ObservableCollection<QuestionItem>();

            List<SurveyNewOptions> _options = _data.content.msg[0].options;

            // With a single option only the complex branch runs and LastQuestionItem stays unset;
            // with two options the second becomes LastQuestionItem and ItemList stays empty.
            for (int i = 0; i < _options.Count; i++)
            {
                if (i == 0)
                {
                    SurveyNewOptions _firstChild = _options[0];
                    ComplexItem _complexItem = new ComplexItem
                    {
                        Id = _firstChild.id,
                        ItemText = _firstChild.option,
                        txtDeviceNameTips = _data.content.lables.productName,
                        txtDeviceStr = _data.content.lables.deviceStr,
                        txtOrStr = _data.content.lables.or
                    };                    

                    List<ComplexItemChild> _complexItemChildList = new List<ComplexItemChild>();

                    List<SurveyNewOptions> _subChild = _firstChild.children;

                    // For children [P, Q, R, S], P becomes ItemFirstChild with its own children as
                    // grandsons, Q and R go into ItemChild, and S becomes ItemLastChild. With one
                    // child, ItemLastChild stays unset.
                    for (int j = 0; j < _subChild.Count; j++)
                    {
                        if (j == 0)
                        {
                            List<ComplexItemChild> _grandsonList = new List<ComplexItemChild>();

                            _subChild[0].children.ForEach(delegate(SurveyNewOptions _subGrandson)
                            {
                                _grandsonList.Add(new ComplexItemChild(_subGrandson.id, _subGrandson.option));
                            });

                            _complexItem.ItemFirstChild = new ComplexItemFirstChild
                            {
                                Id = _subChild[0].id,
                                ItemFirstText = _subChild[0].option,
                                ItemFirstGrandson = _grandsonList
                            };
                        }
                        else if (j == _subChild.Count - 1)
                        {
                            _complexItem.ItemLastChild = new ComplexItemChild(_subChild[j].id, _subChild[j].option);
                        }
                        else
                        {
                            _complexItemChildList.Add(new ComplexItemChild(_subChild[j].id, _subChild[j].option));
                        }
                    }

                    _complexItem.ItemChild = _complexItemChildList;

                    _vmData.ComplexItem = _complexItem;

                    // Skips the checks below, so index 0 cannot also become LastQuestionItem when
                    // it is the only option.
                    continue;
                }

                if (i == _options.Count - 1)
                {
                    _vmData.TextBoxTips = _data.content.lables.anyComments;

                    // The last option gets the TextBoxTemplate key and the anyComments label as
                    // its hint, while middle options get NormalTemplate.
                    _vmData.LastQuestionItem = new QuestionItem("TextBoxTemplate", _options[i].id, _options[i].option);
                }
                else
                {
                    _temp_itemList.Add(new QuestionItem("NormalTemplate", _options[i].id, _options[i].option));
                }
            }

            _vmData.ItemList = _temp_itemList;

            // Each model built here subscribes, so both the resource model and the fetched model
            // can close the window.
            _vmData.CloseWindows += CloseClick;

            return _vmData;
        }

        /// <summary>
        /// Expects both models to have ComplexItem, ItemFirstChild, ItemLastChild and
        /// LastQuestionItem set. List entries are matched by Id with a nested scan: new entries
        /// with no matching old Id keep their defaults, and old entries missing from the new list
        /// are dropped.
        /// </summary>
        private void ConvertOldData(SurveyWindowV2ViewModel _newData, SurveyWindowV2ViewModel _oldData)
        {
            _newData.FirstQuestionVisibility = _oldData.FirstQuestionVisibility;
            _newData.GrandsonQuestionVisibility = _oldData.GrandsonQuestionVisibility;
            _newData.QuestionsVisibility = _oldData.QuestionsVisibility;

            _newData.ComplexItem.IsSelected = _oldData.ComplexItem.IsSelected;
            _newData.ComplexItem.ItemFirstChild.IsSelected = _oldData.ComplexItem.ItemFirstChild.IsSelected;
            _newData.ComplexItem.ItemLastChild.IsSelected = _oldData.ComplexItem.ItemLastChild.IsSelected;
            _newData.ComplexItem.txtDeviceName = _oldData.ComplexItem.txtDeviceName;
            _newData.ComplexItem.txtIMEINum = _oldData.ComplexItem.txtIMEINum;
            _newData.ComplexItem.txtSNNum = _oldData.ComplexItem.txtSNNum;
            // For new ItemChild ids [7, 8] and old ids [8, 9], only id 8 takes its old IsSelected
            // value.
            for (int i = 0; i < _newData.ComplexItem.ItemChild.Count; i++)
            {
                foreach (ComplexItemChild item in _oldData.ComplexItem.ItemChild)
                {
                    if (_newData.ComplexItem.ItemChild[i].Id == item.Id)
                    {
                        _newData.ComplexItem.ItemChild[i].IsSelected = item.IsSelected;
                    }
                }
            }
            for (int i = 0; i < _newData.ComplexItem.ItemFirstChild.ItemFirstGrandson.Count; i++)
            {
                foreach (ComplexItemChild item in _oldData.ComplexItem.ItemFirstChild.ItemFirstGrandson)
                {
                    if (_newData.ComplexItem.ItemFirstChild.ItemFirstGrandson[i].Id == item.Id)
                    {
                        _newData.ComplexItem.ItemFirstChild.ItemFirstGrandson[i].IsSelected = item.IsSelected;
                    }
                }
            }

            // The free-text answer and its tick carry over as well, not only the selection flags.
            _newData.LastQuestionItem.IsSelected = _oldData.LastQuestionItem.IsSelected;
            _newData.LastQuestionItem.ItemTextBoxText = _oldData.LastQuestionItem.ItemTextBoxText;
            for (int i = 0; i < _newData.ItemList.Count; i++)
            {
                foreach (QuestionItem item in _oldData.ItemList)
                {
                    if (_newData.ItemList[i].Id == item.Id)
                    {
                        _newData.ItemList[i].IsSelected = item.IsSelected;
                    }
                }
            }
        }

        #endregion

        #region Close

        /// <summary>
        /// Wrapped in Dispatcher.Invoke so the CloseWindows event can be raised from any thread.
        /// </summary>
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() => {
                Close();
            });
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the press is checked first.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        #endregion

        #region IMEI & SN & Other

        /// <summary>
        /// Submit is enabled only when both the IMEI and SN error labels are hidden. For example,
        /// "12a" shows the IMEI error and disables submit, and "123" hides it and re-enables submit
        /// only if the SN error is already hidden.
        /// </summary>
        private void txtIMEIChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Runs before validation, so typing even invalid text still ticks the device checkbox.
            IsCheckedLastChild();

            if (!_regexIMEI.IsMatch(((System.Windows.Controls.TextBox)sender).Text))
            {
                this.txtErrorVerifyIMEI.Visibility = Visibility.Visible;
                this.btnSubmit.IsEnabled = false;
            }
            else
            {
                this.txtErrorVerifyIMEI.Visibility = Visibility.Hidden;

                if (txtErrorVerifySN.Visibility == Visibility.Hidden)
                {
                    this.btnSubmit.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Mirrors txtIMEIChanged with the SN regex and checks the IMEI label before enabling
        /// submit.
        /// </summary>
        private void txtSNChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsCheckedLastChild();

            if (!_regexSN.IsMatch(((System.Windows.Controls.TextBox)sender).Text))
            {
                this.txtErrorVerifySN.Visibility = Visibility.Visible;
                this.btnSubmit.IsEnabled = false;
            }
            else
            {
                this.txtErrorVerifySN.Visibility = Visibility.Hidden;

                if (txtErrorVerifyIMEI.Visibility == Visibility.Hidden)
                {
                    this.btnSubmit.IsEnabled = true;
                }
            }
        }

        private void txtDeviceName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            IsCheckedLastChild();
        }

        /// <summary>
        /// Keeps the last root checkbox in step with its text box: ticked while it holds any text,
        /// cleared when it is emptied.
        /// </summary>
        private void txtOther_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtLastRootNode.Text))
            {
                this.ckLastRootNode.IsChecked = false;
            }
            else
            {
                this.ckLastRootNode.IsChecked = true;
            }
        }

        /// <summary>
        /// Ticks ckItemLastChild when any of the device name, IMEI or SN boxes has text. For
        /// example, an empty name and IMEI with SN "A1" ticks it, and clearing all three unticks
        /// it.
        /// </summary>
        private void IsCheckedLastChild()
        {
            if (string.IsNullOrEmpty(this.txtDeviceName.Text) &&
                string.IsNullOrEmpty(this.txtIMEI.Text) &&
                string.IsNullOrEmpty(this.txtSN.Text))
            {
                this.ckItemLastChild.IsChecked = false;
            }
            else
            {
                this.ckItemLastChild.IsChecked = true;
            }
        }

        #endregion
    }
}
