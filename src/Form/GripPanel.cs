/*
 * Lets a panel drag and size-toggle the form held in Form_Parasitifer, and gives the panel itself
 * rounded corners through a window region. Mouse handling decides per event: an unmodified left
 * double-click may maximize or restore the form when Form_LeftsKeyMax is set, any other left press
 * starts a system move, and a right release does the toggle when Form_RightKeyMax is set and no
 * modifier key is held. The rounded region depends on the panel size and both corner values, so it
 * is rebuilt whenever one of them changes.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace System.Form
{
    public  class GripPanel : Panel   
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

        public Render _Render = new Render();
        private int _Corner_Width = 50;
        /// <summary>
        /// Each corner is cut by an ellipse of _Corner_Width by _Corner_Height pixels, so the
        /// starting 50 by 50 rounds the corners with a 25-pixel radius, while 0 leaves them square.
        /// </summary>
        private int _Corner_Height = 50;



        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Double-clicks are swallowed here in every case, so base.OnMouseDown is never called
            // for them.
            if (e.Clicks > 1 && e.Button == MouseButtons.Left)
            {
                //左键双击 Control.ModifierKeys为任何键都不按下时的值为0;
                if (ModifierKeys == Keys.None && Form_LeftsKeyMax && this.Form_Parasitifer != null)
                {
                    WinAPI.ReleaseCapture();

                    if (this.Form_Parasitifer.WindowState != FormWindowState.Maximized)
                    {
                        WinAPI.LockWindowUpdate(this.Form_Parasitifer.Handle);
                        // SendMessage blocks until the form has maximized, so unlocking on the
                        // next line does not reveal a half-drawn state.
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
                // Dropping mouse capture before the move command lets the system's modal move loop
                // take over the mouse for the drag.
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

        /// <summary>
        /// 圆角弧线所在矩形的宽度
        /// </summary>
        [DefaultValue(typeof(int), "0")]
        [Description("圆角弧线所在矩形的宽度")]
        public int Corner_Width
        {
            get { return this._Corner_Width; }
            set
            {
                this._Corner_Width = value;
                // Touching Handle here creates the window handle if it does not exist yet, so the
                // region is applied even before the panel is shown.
                Render.SetRegion(this.Handle, this.Width, this.Height, this._Corner_Width, this._Corner_Height);
            }
        }
        /// <summary>
        /// 圆角弧线所在矩形的高度
        /// </summary>
        [DefaultValue(typeof(int), "0")]
        [Description("圆角弧线所在矩形的高度")]
        public int Corner_Height
        {
            get { return this._Corner_Height; }
            set
            {
                this._Corner_Height = value;
                Render.SetRegion(this.Handle, this.Width, this.Height, this._Corner_Width, this._Corner_Height);
            }
        }


        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Runs after base.OnResize so Width and Height already hold the new size; a region
            // built for the old size would keep the old outline.
            Render.SetRegion(this.Handle, this.Width, this.Height, this._Corner_Width, this._Corner_Height);
        }
    }
}
