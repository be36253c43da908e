/*
 * Gathers Win32 message, hit-test and system-command constants with P/Invoke declarations for
 * user32 and gdi32. The grip controls send WM_SYSCOMMAND with an SC_ value plus HTCAPTION to move,
 * maximize or restore a form, wrapping state changes in LockWindowUpdate, and Render uses the
 * region functions to clip controls to rounded rectangles.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace System.Form
{
    public  class WinAPI
    {
        internal const int WM_SYSCOMMAND = 0x112;
        internal const int WM_NCHITTEST = 0x84;
        internal const int HTCLIENT = 0x1;
        /// <summary>
        /// SC_MOVE, SC_MAXIMIZE and SC_RESTORE all have a zero low four bits, so adding HTCAPTION
        /// to them leaves the command part of the value intact.
        /// </summary>
        internal const int HTCAPTION = 0x2;
        internal const int SC_MOVE = 0xF010;
        internal const int SC_MINIMIZE = 0xF020;
        internal const int SC_MAXIMIZE = 0xF030;
        internal const int SC_RESTORE = 0xF120;
 
        public const int WM_ERASEBKGND = 0x0014;//清除背景 
        public const int WM_LBUTTONDOWN = 0x0201;//1.本消息在鼠标左键按下时发送 
        public const int WM_LBUTTONUP = 0x0202;//2.本消息在鼠标左键松开时发送 
        public const int WM_LBUTTONDBLCLK = 0x0203;//本消息在鼠标左键双击时发送 
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_PAINT = 0x000F;//重绘消息 
        public const int WM_CREATE = 0x0001;//创建一个窗口 

        public const int WM_ACTIVATE = 0x0006;  //激活窗体 
        public const int WM_NCCREATE = 0x0081; //非客户区创建 

        public const int WM_NCCALCSIZE = 0x0083;//非客户区计算大小 
        public const int WM_NCPAINT = 0x0085;//非客户区需要更改 
        public const int WM_NCACTIVATE = 0x0086;//非客户区为激活状态 
        public const int WM_NCLBUTTONDOWN = 0x00A1;//在非工作区内按下鼠标左键 
        public const int WM_NCLBUTTONUP = 0x00A2;//在非工作区内放开鼠标左键 
        public const int WM_NCLBUTTONDBLCLK = 0x00A3; //在非工作区内双击鼠标左键 

        public const int WM_NCMOUSEMOVE = 0x00A0;//移动鼠标 

        public const int HTLEFT = 10;//左边界 
        public const int HTRIGHT = 11;//右边界 
        public const int HTTOP = 12;//上边界 
        public const int HTTOPLEFT = 13;//左上角 
        public const int HTTOPRIGHT = 14; //右上角 
        public const int HTBOTTOM = 15;//下边界 
        public const int HTBOTTOMLEFT = 16; //左下角 
        public const int HTBOTTOMRIGHT = 17;//右下角 

        public const int WM_FALSE = 0;
        public const int WM_TRUE = 1;



        /// <summary>
        /// Sends synchronously: the call returns only after the target window has handled the
        /// message, so callers can unlock drawing straight afterwards.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wparam, int lparam);


        [DllImport("user32", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();


        [DllImport("user32.dll", EntryPoint = "SetCapture")]
        public static extern IntPtr SetCapture(IntPtr hWnd);

        /// <summary>
        /// A window handle blocks drawing in that window and IntPtr.Zero lifts the lock; only one
        /// window can be locked at a time, so each lock is paired with an unlock.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LockWindowUpdate")]
        public static extern int LockWindowUpdate(IntPtr hwndLock);

        /// <summary>
        /// Returns the region handle, or zero on failure; it has to be freed with DeleteObject
        /// unless SetWindowRegion has taken it over.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateRoundRectRgn", CharSet = CharSet.Ansi)]
        public static extern int CreateRoundRectangleRegion(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect, int nWidthEllipse, int nHeightEllipse); //创建矩形的API,返回矩形的句柄
        /// <summary>
        /// 设置窗体的区域, 使之生成圆角矩形
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowRgn", CharSet = CharSet.Ansi)]
        public static extern int SetWindowRegion(IntPtr hWnd, int hRgn, bool bRedraw);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", CharSet = CharSet.Ansi)]
        public static extern int DeleteObject(int hObject);//释放对象
    }
}
