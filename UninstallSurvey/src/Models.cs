using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace UninstallSurvey
{
    public class SurveyLables
    {
        public string thankStr, pleaseStr, submit, chooseReason, chooseWhich, chooseWhy, enterOther, unsupportedDevice,
            invalidIMEI, invalidSN, productName, deviceStr, or, anyComments;
    }

    public class SurveyNewOptions
    {
        public string id { get; set; }
        public string option { get; set; }
        public List<SurveyNewOptions> children { get; set; } = new List<SurveyNewOptions>();
    }

    public class SurveyQuestion
    {
        public string id { get; set; }
        public string question { get; set; }
        public List<SurveyNewOptions> options { get; set; }
    }

    public class SurveyContent
    {
        public SurveyLables lables { get; set; }
        public List<SurveyQuestion> msg { get; set; }
    }

    public class SurveyResponseModel
    {
        public string code { get; set; }
        public string desc { get; set; }
        public SurveyContent content { get; set; }
    }

    public class SurveyRecord
    {
        public string imei, sn, productName, qId, result;
    }

    public class SurveyPostAnswerModel
    {
        public List<SurveyRecord> records { get; set; }
    }

    public class SurveyPostResponseModel
    {
        public string code { get; set; }
        public string desc { get; set; }
    }

    /// <summary>An answer that the window shows as a check box.</summary>
    public class ComplexItemChild : INotifyPropertyChanged
    {
        private bool _IsSelected;

        public ComplexItemChild() { }

        public ComplexItemChild(string id, string itemText)
        {
            Id = id;
            ItemText = itemText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string ItemText { get; set; }

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }

    public class QuestionItem : ComplexItemChild
    {
        public QuestionItem(string template, string id, string itemText) : base(id, itemText)
        {
            Template = template;
        }

        public string Template { get; set; }
        public string ItemTextBoxText { get; set; }
    }

    public class ComplexItemFirstChild : ComplexItemChild
    {
        public string ItemFirstText { get; set; }
        public List<ComplexItemChild> ItemFirstGrandson { get; set; }
    }

    public class ComplexItem : ComplexItemChild
    {
        public ComplexItemFirstChild ItemFirstChild { get; set; }
        public List<ComplexItemChild> ItemChild { get; set; }
        public ComplexItemChild ItemLastChild { get; set; }
        public string txtDeviceNameTips { get; set; }
        public string txtDeviceStr { get; set; }
        public string txtOrStr { get; set; }
        public string txtDeviceName { get; set; }
        public string txtIMEINum { get; set; }
        public string txtSNNum { get; set; }
    }

    public class LangTextBox : TextBox { }

    public class LangTextBlock : TextBlock { }
}
