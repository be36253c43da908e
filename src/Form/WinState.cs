/*
 * Toggles a form between borderless maximized full screen and the border style and window state it
 * had before, keeping those two values in the instance between calls. The first call on a new
 * instance always goes to full screen, and each later call reverses the previous one.
 */
using System.Windows.Forms;

namespace System.Form
{
    public class WinState
    {
        /// <summary>
        /// 默认是 最大化
        /// </summary>
        FormWindowState _Windown_State = FormWindowState.Maximized;
        FormBorderStyle _FormBorderStyle;
        bool _Window_Title_Visble = true;

        /// <summary>
        /// 切换窗体状态
        /// </summary>
        /// <param name="p_Form"></param>
        /// <returns>切换成 有标题栏的最大化的窗体 返回 true; 切换成 无标题栏的全屏窗体 返回 false</returns>
        public bool Change_Window_State(System.Windows.Forms.Form p_Form)
        {
            try
            {
                WinAPI.LockWindowUpdate(p_Form.Handle);
            }
            catch { }

            if (_Window_Title_Visble)
            {
                _FormBorderStyle = p_Form.FormBorderStyle;
                _Windown_State = p_Form.WindowState;

                p_Form.FormBorderStyle = FormBorderStyle.None;
                // Passing through Normal before Maximized makes the maximized bounds be recomputed
                // for the new border style, even when the form was already maximized.
                p_Form.WindowState = FormWindowState.Normal;
                p_Form.WindowState = FormWindowState.Maximized;

                _Window_Title_Visble = false;
            }
            else
            {
                p_Form.FormBorderStyle = this._FormBorderStyle;
                p_Form.WindowState = FormWindowState.Normal;
                p_Form.WindowState = _Windown_State;

                _Window_Title_Visble = true;
            }

            try
            {
                WinAPI.LockWindowUpdate(IntPtr.Zero);
            }
            catch { }

            return this._Window_Title_Visble;
        }
    }
}
