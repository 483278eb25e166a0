using System.Windows;
using System.Windows.Controls;

namespace Assist.Ctrl
{
    /// <summary>
    /// 等待提示: Begin/End为忙碌提示, ProcessBegin/ProcessUpdate/ProcessEnd为带百分比的进度
    /// </summary>
    public partial class ProcessWait : UserControl
    {
        public ProcessWait()
        {
            InitializeComponent();
        }

        public void Begin()
        {
            Begin("请稍候...");
        }

        public void Begin(string Message)
        {
            txtMessage.Text = Message;
            progressBar.Visibility = Visibility.Collapsed;
            LayoutRoot.Visibility = Visibility.Visible;
        }

        public void End()
        {
            LayoutRoot.Visibility = Visibility.Collapsed;
        }

        public void ProcessBegin()
        {
            Begin("0%");
            progressBar.Value = 0;
            progressBar.Visibility = Visibility.Visible;
        }

        public void ProcessUpdate(string Message, int Percent)
        {
            txtMessage.Text = Message;
            progressBar.Value = Percent;
        }

        public void ProcessEnd()
        {
            End();
        }
    }
}
