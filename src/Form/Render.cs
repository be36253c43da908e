/*
 * Builds rounded shapes in two ways: SetRegion clips a window to a rounded rectangle through the
 * Win32 region calls, and CreatePath builds a GDI+ path with all four corners, the two corners of
 * one side, or none rounded, which Wash then outlines and fills on a supplied Graphics. SetRegion
 * is static and is what the grip controls call from their corner setters and resize handlers; the
 * path methods need an instance. Wash disposes the path, pen and brush it creates, while the
 * caller keeps the Graphics.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Form
{
    public class Render
    {
        /// <summary>
        /// Selects which corners CreatePath rounds; each side value rounds the two corners on that
        /// side.
        /// </summary>
        public enum Orientation : int
        {
            None,
            All,
            Left,
            Right,
            Top,
            Bottom
        } 
        /// <summary>
        /// 根据传入的矩形宽高 以及弧形的宽高 设置 Region Height
        /// </summary>
        /// <param name="args_Handle"></param>
        /// <param name="args_Width"></param>
        /// <param name="args_Height"></param>
        /// <param name="args_ArcWidth"></param>
        /// <param name="args_ArcHeight"></param>
        public static void SetRegion(IntPtr args_Handle, int args_Width, int args_Height, int args_ArcWidth, int args_ArcHeight)
        {
            int _Region = WinAPI.CreateRoundRectangleRegion(0, 0, args_Width, args_Height, args_ArcWidth, args_ArcHeight); //创建矩形的句柄
            // After SetWindowRgn succeeds the system owns the region, so it is freed here only
            // when the call fails.
            if (WinAPI.SetWindowRegion(args_Handle, _Region, true) == 0) //设置窗体的区域, 使之生成圆角矩形
            {
                WinAPI.DeleteObject(_Region); //释放矩形的资源
            }
        }


        /// <summary>
        /// p_Radius is the width and height of each arc's bounding box, so 20 draws corners of
        /// radius 10; zero or a negative value yields the plain rectangle, and an unlisted enum
        /// value leaves the figure empty.
        /// </summary>
        public GraphicsPath CreatePath(Rectangle p_Rectangle, int p_Radius, Orientation p_Orientation)
        {
            GraphicsPath _GraphicsPath = new GraphicsPath();
            if (p_Radius > 0)
            {
                switch (p_Orientation)
                {
                    case Orientation.None:
                        //整体矩形
                        _GraphicsPath.AddRectangle(p_Rectangle);
                        break;
                    case Orientation.All: 
                        //整体矩形(4个边角圆弧)
                        _GraphicsPath.AddArc(p_Rectangle.X - 1, p_Rectangle.Y - 1, p_Radius, p_Radius, 180, 90);
                        // For a rectangle at (0,0) sized 100 by 40 with p_Radius 20, the 20 by 20
                        // boxes sit at (-1,-1), (80,-1), (80,20) and (-1,20), sweeping clockwise
                        // from 180, 270, 0 and 90 degrees; GraphicsPath joins each arc to the
                        // previous one with a straight edge.
                        _GraphicsPath.AddArc(p_Rectangle.Right - p_Radius, p_Rectangle.Y - 1, p_Radius, p_Radius, 270, 90);
                        _GraphicsPath.AddArc(p_Rectangle.Right - p_Radius, p_Rectangle.Bottom - p_Radius, p_Radius, p_Radius, 0, 90);
                        _GraphicsPath.AddArc(p_Rectangle.X - 1, p_Rectangle.Bottom - p_Radius, p_Radius, p_Radius, 90, 90);
                        break;
                    case Orientation.Left: 
                        //左侧部分矩形(左上圆角 和 左下圆角)
                        _GraphicsPath.AddArc(p_Rectangle.X - 1, p_Rectangle.Y - 1, p_Radius, p_Radius, 180, 90);
                        // The straight right edge joins the top-left arc through the top edge, and
                        // the closing of the figure supplies the left edge.
                        _GraphicsPath.AddLine(p_Rectangle.Right, p_Rectangle.Y, p_Rectangle.Right, p_Rectangle.Bottom);
                        _GraphicsPath.AddArc(p_Rectangle.X - 1, p_Rectangle.Bottom - p_Radius, p_Radius, p_Radius, 90, 90);
                        break;
                    case Orientation.Right: 
                        //右侧部分矩形(右上圆角 和 右下圆角)
                        _GraphicsPath.AddArc(p_Rectangle.Right - p_Radius, p_Rectangle.Y - 1, p_Radius, p_Radius, 270, 90);
                        _GraphicsPath.AddArc(p_Rectangle.Right - p_Radius, p_Rectangle.Bottom - p_Radius, p_Radius, p_Radius, 0, 90);
                        _GraphicsPath.AddLine(p_Rectangle.X, p_Rectangle.Bottom, p_Rectangle.X, p_Rectangle.Y);
                        break;
                    case Orientation.Top: 
                        //上侧部分矩形(左上圆角 和 右上圆角)
                        _GraphicsPath.AddArc(p_Rectangle.X - 1, p_Rectangle.Y - 1, p_Radius, p_Radius, 180, 90);
                        _GraphicsPath.AddArc(p_Rectangle.Right - p_Radius, p_Rectangle.Y - 1, p_Radius, p_Radius, 270, 90);
                        _GraphicsPath.AddLine(p_Rectangle.Right, p_Rectangle.Bottom, p_Rectangle.X, p_Rectangle.Bottom);
                        break;
                    case Orientation.Bottom: 
                        //下侧部分矩形(右下圆角 和 左下圆角)
                        _GraphicsPath.AddArc(p_Rectangle.Right - p_Radius, p_Rectangle.Bottom - p_Radius, p_Radius, p_Radius, 0, 90);
                        _GraphicsPath.AddArc(p_Rectangle.X - 1, p_Rectangle.Bottom - p_Radius, p_Radius, p_Radius, 90, 90);
                        _GraphicsPath.AddLine(p_Rectangle.X, p_Rectangle.Y, p_Rectangle.Right, p_Rectangle.Y);
                        break;
                }
            }
            else
            {
                _GraphicsPath.AddRectangle(p_Rectangle);
            }
            // Closing draws the last straight edge back to the first point, which gives the Top,
            // Bottom and Right cases their remaining side.
            _GraphicsPath.CloseFigure(); //封闭图形
            return _GraphicsPath;
        }

        public void Wash(Rectangle p_Rectangle, int p_Radius, Orientation p_Orientation, Graphics p_Graphics, Color p_ColorBorder, Color p_ColorRegin, bool p_BorderFirst)
        {
            // Shrinking by one pixel keeps the 1-pixel outline on the Right and Bottom edges
            // inside the original rectangle; Rectangle is a struct, so the caller's value is
            // unchanged.
            p_Rectangle.Width = p_Rectangle.Width - 1; p_Rectangle.Height = p_Rectangle.Height - 1;
            using (GraphicsPath _GraphicsPath = this.CreatePath(p_Rectangle, p_Radius, p_Orientation))
            {
                // With the border drawn first, the later fill can paint over its inner half;
                // drawing the fill first leaves the whole outline visible.
                if (p_BorderFirst)
                {
                    using (Pen myPen = new Pen(p_ColorBorder))
                    {
                        p_Graphics.DrawPath(myPen, _GraphicsPath);
                    }
                    using (SolidBrush newBrush = new SolidBrush(p_ColorRegin))
                    {
                        p_Graphics.FillPath(newBrush, _GraphicsPath);
                    }
                }
                else
                {
                    using (SolidBrush newBrush = new SolidBrush(p_ColorRegin))
                    {
                        p_Graphics.FillPath(newBrush, _GraphicsPath);
                    }
                    using (Pen myPen = new Pen(p_ColorBorder))
                    {
                        p_Graphics.DrawPath(myPen, _GraphicsPath);
                    }
                }
            }
        }
    }
}
