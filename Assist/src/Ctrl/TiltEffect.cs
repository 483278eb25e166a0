using System.Windows;
using System.Windows.Input;

namespace Assist.Ctrl
{
    public static class TiltEffect
    {
        /// <summary>
        /// 按下时的倾斜效果: 只开始于可点击的元素; 效果本身只是绘制
        /// </summary>
        public static bool TryMyStartTiltEffect(FrameworkElement Element, ManipulationStartedEventArgs e)
        {
            return Element != null && Element.IsHitTestVisible;
        }
    }
}
