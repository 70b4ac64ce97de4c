using System.Windows;
using System.Windows.Media;

namespace evritra.mivenor.service.framework.smartdevice
{
    public enum ButtonStyle { OK, SnBtn, Style_1, Style_2, OkCancelStyle, CommonStyle, AutoCloseStyle, MessageBoxOnly }

    /// <summary>How the device framework asks the user; the host hands in its message box.</summary>
    public interface IMessageBox
    {
        int MessageBox(string title, string content, ButtonStyle style, string[] buttons, string checkText, bool isChecked);

        MessageBoxResult MessageBoxOneButton(string title, string content, string buttonText, ImageSource icon);
    }

    public class MessageBoxHelper
    {
        public static MessageBoxHelper Instance { get; } = new MessageBoxHelper();

        public IMessageBox Message { get; set; }
    }
}
