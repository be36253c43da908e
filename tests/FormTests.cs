/*
 * Drives the Windows Forms helpers in System.Form. OnShownForm gives each test a real form on its
 * own STA thread and carries any error back to the test thread. Mouse and SetField reach into
 * protected handlers and public fields by reflection, so the grip controls can be pressed and
 * configured without real input. The tests cover grip mouse handling, WinState toggling, Return
 * marshalling a handler onto the UI thread, and Render's rounded paths and fills.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Form;
using Xunit;
using WinForm = System.Windows.Forms.Form;

namespace Systems.Tests
{
    public class FormTests
    {
        /// <summary> Shows a form on its own UI thread, runs p_Test once it is shown, then closes it. </summary>
        static void OnShownForm(Action<WinForm> p_Test)
        {
            Exception _Error = null;
            // These are written on the form's thread and read after Join, which orders those
            // writes before the reads.
            bool _Ran = false;
            Thread _Thread = new Thread(() =>
            {
                try
                {
                    WinForm _Form = new WinForm();
                    _Form.Shown += (p_Sender, p_Args) =>
                    {
                        try { p_Test(_Form); _Ran = true; }
                        catch (Exception _Exception) { _Error = _Exception; }
                        // Close runs even when p_Test threw, so Application.Run returns and the
                        // thread can end.
                        _Form.Close();
                    };
                    Application.Run(_Form);
                }
                catch (Exception _Exception) { _Error = _Exception; }
            });
            // Windows Forms needs a single-threaded apartment thread to host a form.
            _Thread.SetApartmentState(ApartmentState.STA);
            _Thread.Start();
            // The 30000 ms limit fails the test instead of hanging it if the form never closes.
            Assert.True(_Thread.Join(30000));
            if (_Error != null) { throw new Exception("On the form: " + _Error.Message, _Error); }
            // This checks that p_Test reached its end, not merely that no error was recorded.
            Assert.True(_Ran);
        }

        /// <summary> Calls the control's own OnMouseDown or OnMouseUp, as a mouse press would. </summary>
        static void Mouse(Control p_Control, string p_Handler, MouseButtons p_Button, int p_Clicks)
        {
            // OnMouseDown and OnMouseUp are protected, so they are found on Control by reflection.
            // Invoke still dispatches to the grip's own override.
            typeof(Control).GetMethod(p_Handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(p_Control, new object[] { new MouseEventArgs(p_Button, p_Clicks, 5, 5, 0) });
        }

        static void SetField(Control p_Control, string p_Name, object p_Value)
        {
            // GetField with no binding flags finds only public fields, so each name passed here
            // must be a public field on the grip's type.
            p_Control.GetType().GetField(p_Name).SetValue(p_Control, p_Value);
        }

        [Fact]
        public void Grip_Controls_Drag_And_Maximize_Their_Host_Form()
        {
            OnShownForm(p_Form =>
            {
                foreach (Control _Grip in new Control[] { new GripPanel(), new GripLabel(), new GripPictureBox(), new GripGroupBox(), new GripProgressBar() })
                {
                    int _Downs = 0, _Ups = 0;
                    _Grip.MouseDown += (p_Sender, p_Args) => _Downs++;
                    _Grip.MouseUp += (p_Sender, p_Args) => _Ups++;
                    p_Form.Controls.Add(_Grip);

                    Mouse(_Grip, "OnMouseDown", MouseButtons.Left, 1);
                    // With no host form set, a press is passed on to handlers as usual.
                    Assert.Equal(1, _Downs);

                    SetField(_Grip, "Form_Parasitifer", p_Form);
                    SetField(_Grip, "Form_LeftsKeyMax", true);
                    SetField(_Grip, "Form_RightKeyMax", true);
                    Mouse(_Grip, "OnMouseDown", MouseButtons.Left, 1);
                    Mouse(_Grip, "OnMouseDown", MouseButtons.Left, 2);
                    Mouse(_Grip, "OnMouseUp", MouseButtons.Right, 1);
                    // With a host form and both maximize flags set, the left single press, the
                    // double press and the right release are all expected to be kept from the
                    // handlers.
                    Assert.Equal(1, _Downs);
                    Assert.Equal(0, _Ups);

                    SetField(_Grip, "Form_RightKeyMax", false);
                    Mouse(_Grip, "OnMouseUp", MouseButtons.Right, 1);
                    // Once Form_RightKeyMax is false, the right release reaches the handlers
                    // again.
                    Assert.Equal(1, _Ups);

                    _Grip.Size = new Size(120, 70);
                    PropertyInfo _Corner = _Grip.GetType().GetProperty("Corner_Width");
                    if (_Corner != null) { _Corner.SetValue(_Grip, 30); }
                    // There are no assertions after this, so these lines only need to run without
                    // an exception. DoEvents lets pending messages, such as the repaint after the
                    // resize, be handled.
                    Application.DoEvents();
                }
            });
        }

        [Fact]
        public void WinState_Toggles_Twice_And_Restores_The_Border()
        {
            OnShownForm(p_Form =>
            {
                // FixedSingle is set first so the test can tell that the border was restored, not
                // merely reset.
                p_Form.FormBorderStyle = FormBorderStyle.FixedSingle;
                WinState _WinState = new WinState();
                // The first call removes the border, maximizes the form and returns false. The
                // second call restores both and returns true.
                Assert.False(_WinState.Change_Window_State(p_Form));
                Assert.Equal(FormBorderStyle.None, p_Form.FormBorderStyle);
                Assert.Equal(FormWindowState.Maximized, p_Form.WindowState);
                Assert.True(_WinState.Change_Window_State(p_Form));
                Assert.Equal(FormBorderStyle.FixedSingle, p_Form.FormBorderStyle);
                Assert.Equal(FormWindowState.Normal, p_Form.WindowState);
            });
        }

        [Fact]
        public void Return_Runs_The_Handler_On_The_UI_Thread()
        {
            object _Result = null, _AsyncResult = null;
            int _HandlerThread = 0, _UiThread = 0;
            OnShownForm(p_Form =>
            {
                _UiThread = Thread.CurrentThread.ManagedThreadId;
                Return _Return = new Return();
                Return.Return_Handler _Handler = (Key, Value, Parameter, UserState) =>
                {
                    _HandlerThread = Thread.CurrentThread.ManagedThreadId;
                    return Key + Value;
                };
                // DoWork is called from a thread other than the UI thread, so it has to marshal
                // the handler onto p_Form's thread.
                Thread _Worker = new Thread(() =>
                {
                    _Result = _Return.DoWork(p_Form, _Handler, "k", 1, null, null);
                    IAsyncResult _Async = _Return.DoWorkAsync(p_Form, _Handler, "a", 2, null, null) as IAsyncResult;
                    // The result of DoWorkAsync is passed to the form's own EndInvoke, so it must
                    // come from a BeginInvoke on that form. EndInvoke blocks the worker until the
                    // handler has run.
                    _AsyncResult = p_Form.EndInvoke(_Async);
                });
                _Worker.Start();
                // The UI thread pumps messages while it waits. A plain Join here would deadlock,
                // because the handler needs this thread to run.
                while (_Worker.IsAlive) { Application.DoEvents(); Thread.Sleep(10); }
            });
            Assert.Equal("k1", _Result);
            Assert.Equal("a2", _AsyncResult);
            // _HandlerThread holds the thread of the last handler call, the async one, which must
            // be the UI thread.
            Assert.Equal(_UiThread, _HandlerThread);
        }

        [Fact]
        public void Render_Paths_And_Wash()
        {
            Render _Render = new Render();
            Rectangle _Rectangle = new Rectangle(10, 10, 100, 60);
            // Each Orientation value gets a path with radius 20. The path must stay within the
            // rectangle, allowing one pixel either way, and its last point must carry the GDI+
            // close-subpath flag 0x80.
            foreach (Render.Orientation _Orientation in Enum.GetValues(typeof(Render.Orientation)))
            {
                using (GraphicsPath _Path = _Render.CreatePath(_Rectangle, 20, _Orientation))
                {
                    RectangleF _Bounds = _Path.GetBounds();
                    Assert.True(_Bounds.Left >= _Rectangle.Left - 1 && _Bounds.Top >= _Rectangle.Top - 1, _Orientation.ToString());
                    Assert.True(_Bounds.Right <= _Rectangle.Right + 1 && _Bounds.Bottom <= _Rectangle.Bottom + 1, _Orientation.ToString());
                    Assert.Equal(0x80, _Path.PathTypes[_Path.PointCount - 1] & 0x80);
                }
            }

            using (Bitmap _Bitmap = new Bitmap(100, 60))
            using (Graphics _Graphics = Graphics.FromImage(_Bitmap))
            {
                _Render.Wash(new Rectangle(0, 0, 100, 60), 20, Render.Orientation.All, _Graphics, Color.Red, Color.Blue, false);
                // With Red and Blue passed, the middle pixel (50,30) is Blue and the bottom-edge
                // pixel (50,59) is Red.
                Assert.Equal(Color.Blue.ToArgb(), _Bitmap.GetPixel(50, 30).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), _Bitmap.GetPixel(50, 59).ToArgb());
                // A new Bitmap starts transparent, and the radius-20 corner leaves (1,1) outside
                // the filled shape, so its alpha stays 0.
                Assert.Equal(0, _Bitmap.GetPixel(1, 1).A);
            }
        }
    }
}
