/*
 * Turns a progress bar into a handle for the form in Form_Parasitifer: a left press starts the
 * system's move loop for that form, and a left double-click or a right release with no modifier
 * key toggles it between maximized and restored when Form_LeftsKeyMax or Form_RightKeyMax is set.
 * Presses used for these actions, and every left double-click, skip the base handlers; all other
 * presses reach them.
 */
using System.Windows.Forms;

namespace System.Form
{
    public  class GripProgressBar : ProgressBar   
    {
        public System.Windows.Forms.Form Form_Parasitifer = null;
        /// <summary>
        /// 右键最大化
        /// </summary>
        public bool Form_RightKeyMax = false;
        /// <summary>
        /// 左键双击最大化
        /// </summary>
        public bool Form_LeftsKeyMax = false;



        protected override void OnMouseDown(MouseEventArgs e)
        {
            // e.Clicks above 1 marks a double-click, which is consumed here even when it does not
            // toggle the window.
            if (e.Clicks > 1 && e.Button == MouseButtons.Left)
            {
                //左键双击 Control.ModifierKeys为任何键都不按下时的值为0;
                if (ModifierKeys == Keys.None && Form_LeftsKeyMax && this.Form_Parasitifer != null)
                {
                    WinAPI.ReleaseCapture();

                    if (this.Form_Parasitifer.WindowState != FormWindowState.Maximized)
                    {
                        WinAPI.LockWindowUpdate(this.Form_Parasitifer.Handle);
                        // The form is locked against drawing for the duration of the synchronous
                        // maximize command, then unlocked with IntPtr.Zero.
                        WinAPI.SendMessage(this.Form_Parasitifer.Handle, WinAPI.WM_SYSCOMMAND, WinAPI.SC_MAXIMIZE + WinAPI.HTCAPTION, 0);
                        WinAPI.LockWindowUpdate(IntPtr.Zero);
                    }
                    else
                    {
                        WinAPI.LockWindowUpdate(this.Form_Parasitifer.Handle);
                        WinAPI.SendMessage(this.Form_Parasitifer.Handle, WinAPI.WM_SYSCOMMAND, WinAPI.SC_RESTORE + WinAPI.HTCAPTION, 0);
                        WinAPI.LockWindowUpdate(IntPtr.Zero);
                    }
                }

                return;
            }

            if (this.Form_Parasitifer != null && e.Button == MouseButtons.Left)
            {
                // The capture taken by the control on mouse down is released so the move command
                // can drive the drag.
                WinAPI.ReleaseCapture();
                WinAPI.SendMessage(this.Form_Parasitifer.Handle, WinAPI.WM_SYSCOMMAND, WinAPI.SC_MOVE + WinAPI.HTCAPTION, 0);
                return;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            //右键 Control.ModifierKeys为任何键都不按下时的值为0;
            if (e.Button == MouseButtons.Right && ModifierKeys == Keys.None && this.Form_RightKeyMax && this.Form_Parasitifer != null)
            {
                WinAPI.ReleaseCapture();

                if (this.Form_Parasitifer.WindowState != FormWindowState.Maximized)
                {
                    WinAPI.LockWindowUpdate(this.Form_Parasitifer.Handle);
                    WinAPI.SendMessage(this.Form_Parasitifer.Handle, WinAPI.WM_SYSCOMMAND, WinAPI.SC_MAXIMIZE + WinAPI.HTCAPTION, 0);
                    WinAPI.LockWindowUpdate(IntPtr.Zero);
                }
                else
                {
                    WinAPI.LockWindowUpdate(this.Form_Parasitifer.Handle);
                    WinAPI.SendMessage(this.Form_Parasitifer.Handle, WinAPI.WM_SYSCOMMAND, WinAPI.SC_RESTORE + WinAPI.HTCAPTION, 0);
                    WinAPI.LockWindowUpdate(IntPtr.Zero);
                }

                return;
            }

            base.OnMouseUp(e);
        }


    }
}
