/*
 * Makes a group box act as a grip for the form stored in Form_Parasitifer: a plain left press
 * starts a system move of that form, and, when the two flags allow it, a left double-click or an
 * unmodified right-button release toggles the form between maximized and restored. Both handlers
 * decide from the event, the held modifier keys and the three public fields, which can be changed
 * at any time. Presses the grip consumes never reach the base handlers, so MouseDown or MouseUp
 * subscribers see only the rest.
 */
using System.Windows.Forms;

namespace System.Form
{
    public  class GripGroupBox : GroupBox   
    {
        /// <summary>
        /// Form that is moved or resized; while null, single left presses and right releases fall
        /// through to the base GroupBox handlers.
        /// </summary>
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
            // Every left double-click ends in this branch and skips base.OnMouseDown, even when
            // the flag, modifier or form check below fails.
            if (e.Clicks > 1 && e.Button == MouseButtons.Left)
            {
                //左键双击 Control.ModifierKeys为任何键都不按下时的值为0;
                if (ModifierKeys == Keys.None && Form_LeftsKeyMax && this.Form_Parasitifer != null)
                {
                    WinAPI.ReleaseCapture();

                    if (this.Form_Parasitifer.WindowState != FormWindowState.Maximized)
                    {
                        WinAPI.LockWindowUpdate(this.Form_Parasitifer.Handle);
                        // SendMessage returns only after the form has maximized, so drawing stays
                        // locked for the whole size change and is released right afterwards.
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
                WinAPI.ReleaseCapture();
                // Releasing the capture the control took on mouse down lets the system run its own
                // move loop, which follows the mouse until the button is released.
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
