using System.Windows.Controls;
using EaseTalk.Common;
using EaseTalk.QnOcr;

namespace EaseTalk.Options
{
    /// <summary>
    /// The AI接待 page: how the chat records are read (群聊记录读取方式), by OCR of the chat's
    /// screenshot, by copying its text, or from the chat-record page. The OCR reading and the robot
    /// tab read the choice.
    /// </summary>
    public partial class CtlRobotOptions : UserControl, IOptions
    {
        public CtlRobotOptions(string seller)
        {
            InitializeComponent();
            InitUI(seller);
        }

        public OptionEnum OptionType => OptionEnum.Robot;

        public void InitUI(string seller)
        {
            var method = Params.Robot.ChatRecordFetchMethod;
            rbOcr.IsChecked = method == Params.ChatRecordFetchMethodEnum.Ocr;
            rbCopy.IsChecked = method == Params.ChatRecordFetchMethodEnum.Copy;
            rbToWndText.IsChecked = method == Params.ChatRecordFetchMethodEnum.ToWndText;
        }

        /// <summary>
        /// Stores the choice; the OCR reading runs for the OCR and copy choices, as at the start. An
        /// open robot tab keeps the way it reads until its assist window opens again.
        /// </summary>
        public void Save(string seller)
        {
            var method = rbCopy.IsChecked == true ? Params.ChatRecordFetchMethodEnum.Copy
                : rbToWndText.IsChecked == true ? Params.ChatRecordFetchMethodEnum.ToWndText
                : Params.ChatRecordFetchMethodEnum.Ocr;
            Params.Robot.ChatRecordFetchMethod = method;
            if (method == Params.ChatRecordFetchMethodEnum.ToWndText)
            {
                QnChatOcrManager.Stop();
            }
            else
            {
                QnChatOcrManager.Start();
            }
        }

        /// <summary>The default is the OCR method.</summary>
        public void RestoreDefault()
        {
            rbOcr.IsChecked = true;
            Save(null);
        }
    }
}
