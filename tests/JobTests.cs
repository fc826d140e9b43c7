/*
 * Starts the real form once on a background STA thread through the Window fixture and runs GL
 * reads and GlSurface state changes on that thread, where the control's context is made current.
 * The view and resize tests call GL directly. The pointer tests move the real X pointer with
 * xdotool and then read GlSurface's zoom and angles. Every test in the class shares one window and
 * the singleton GlSurface, so each test either sets the state it needs or compares against values
 * it reads first.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace Pixels3d.Tests
{
    /// <summary>
    /// The program's form, run on a thread of its own as Main runs it; the tests do their GL and
    /// WinForms work on that thread, where the GL context is current.
    /// </summary>
    public class Window
    {
        public MainForm Form;

        public Window()
        {
            // The Shown handler sets this, so the constructor returns only after the form is on
            // screen.
            var shown = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                // The form is created on the thread that runs its message loop, so Invoke in On is
                // routed to this thread.
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            // A background thread keeps the still-running message loop from holding the test
            // process open.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.WaitOne();
        }

        /// <summary>
        /// Runs work on the form's thread, blocks until it finishes and returns its result.
        /// Exceptions thrown by work come back to the caller.
        /// </summary>
        public T On<T>(Func<T> work)
        {
            return (T)Form.Invoke(new Func<T>(() =>
            {
                Form.GlControl.MakeCurrent();
                return work();
            }));
        }
    }

    /// <summary>
    /// xUnit builds one Window for the whole class, so state left by one test is still there for
    /// the next.
    /// </summary>
    public class JobTests : IClassFixture<Window>
    {
        private Window window;
        private GLControl control;

        public JobTests(Window window)
        {
            this.window = window;
            control = window.Form.GlControl;
        }

        // Drives the real pointer on the X display, then gives the form's thread time to take the events.
        private static void Xdo(string arguments)
        {
            // Waiting for xdotool to exit, then sleeping, keeps events in order and gives the form
            // time to handle them before the state is read.
            Process.Start("xdotool", arguments).WaitForExit();
            Thread.Sleep(500);
        }

        private float[] Angles()
        {
            return window.On(() => new[] { GlSurface.Instance.angleX, GlSurface.Instance.angleY });
        }

        [Fact]
        public void ViewShowsThePicturesPixelsInTheirColours()
        {
            var path = Path.Combine(Path.GetTempPath(), "pixels3d-view.png");
            using (var bitmap = new Bitmap(3, 1))
            {
                bitmap.SetPixel(0, 0, Color.Red);
                bitmap.SetPixel(1, 0, Color.Lime);
                bitmap.SetPixel(2, 0, Color.Blue);
                bitmap.Save(path);
            }
            // This replaces the shared list before the redraw below.
            PixelList.CurrentList = PixelList.FromFile(path);

            var pixels = window.On(() =>
            {
                window.Form.ClientSize = new Size(300, 300);
                GlSurface.Instance.zoom = 2;
                GlSurface.Instance.angleX = GlSurface.Instance.angleY = 0;
                // Refresh paints synchronously, so the frame buffer holds the new picture before
                // it is read.
                control.Refresh();
                // At zoom 2 the view is 4 units high, so a pixel's square is a quarter of the height.
                var left = new byte[3];
                var centre = new byte[3];
                // 300 pixels over 4 units is 75 pixels per unit. The red square spans x -1.5 to
                // -0.5, so its centre -1 is at 150-75. The green square is centred on 150.
                GL.ReadPixels(150 - 75, 150, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Rgb, PixelType.UnsignedByte, left);
                GL.ReadPixels(150, 150, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Rgb, PixelType.UnsignedByte, centre);
                return new[] { left, centre };
            });

            Assert.Equal(new byte[] { 255, 0, 0 }, pixels[0]);
            Assert.Equal(new byte[] { 0, 255, 0 }, pixels[1]);
        }

        [Fact]
        public void WheelDownMovesTheCameraAwayAndUpCloser()
        {
            // The pointer is put over the control so that wheel clicks reach it.
            var centre = window.On(() => control.PointToScreen(new Point(control.Width / 2, control.Height / 2)));
            Xdo("mousemove " + centre.X + " " + centre.Y);
            var before = window.On(() => GlSurface.Instance.zoom);

            // In xdotool, button 5 is wheel down and 4 is wheel up. The test expects 5 units of
            // zoom per notch.
            Xdo("click 5");
            Assert.Equal(before + 5, window.On(() => GlSurface.Instance.zoom));
            Xdo("click 4");
            Assert.Equal(before, window.On(() => GlSurface.Instance.zoom));

            // Ten notches up from the default stop short of the origin the camera looks at.
            window.On(() => GlSurface.Instance.zoom = 50);
            // At 5 per notch, ten notches from 50 would reach exactly 0.
            Xdo("click --repeat 10 4");
            Assert.True(window.On(() => GlSurface.Instance.zoom) > 0);
        }

        [Fact]
        public void LeftDragTurnsTheViewAndAPlainMoveDoesNot()
        {
            var centre = window.On(() => control.PointToScreen(new Point(control.Width / 2, control.Height / 2)));
            Xdo("mousemove " + centre.X + " " + centre.Y);
            var before = Angles();

            // No button is held here, so this move must leave both angles unchanged.
            Xdo("mousemove " + (centre.X + 40) + " " + (centre.Y + 30));
            Assert.Equal(before, Angles());

            Xdo("mousedown 1");
            Xdo("mousemove " + centre.X + " " + centre.Y);
            Xdo("mouseup 1");
            var after = Angles();
            Assert.NotEqual(before[0], after[0]);
            Assert.NotEqual(before[1], after[1]);

            // Each move turns by its own step, so dragging out and back to the press point turns nothing.
            Xdo("mousedown 1");
            Xdo("mousemove " + (centre.X + 40) + " " + (centre.Y + 30));
            Xdo("mousemove " + centre.X + " " + centre.Y);
            Xdo("mouseup 1");
            var back = Angles();
            // Three decimal places of precision absorb the float rounding from adding and removing
            // the steps.
            Assert.Equal(after[0], back[0], 3);
            Assert.Equal(after[1], back[1], 3);
        }

        [Fact]
        public void ViewportAndPerspectiveFollowTheSizeWithZeroHeightAsOne()
        {
            // A height of 0 checks that it is clamped.
            foreach (var height in new[] { 200, 0 })
            {
                var state = window.On(() =>
                {
                    window.Form.ClientSize = new Size(400, height);
                    var viewport = new float[4];
                    var projection = new float[16];
                    GL.GetFloat(GetPName.Viewport, viewport);
                    GL.GetFloat(GetPName.ProjectionMatrix, projection);
                    // With a 400×200 control this is a 90° view with aspect 2, near 1 and far 500.
                    var expected = Matrix4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, (float)control.Width / control.Height, 1, 500);
                    for (var i = 0; i < 16; i++)
                    {
                        // OpenTK's Matrix4 stores its elements in the same order as GL's array, so
                        // row i/4, column i%4 pairs with element i.
                        Assert.Equal(expected[i / 4, i % 4], projection[i], 3);
                    }
                    return new[] { control.ClientSize.Width, control.ClientSize.Height, (int)viewport[2], (int)viewport[3] };
                });

                // A height of 200 stays 200, while 0 becomes 1.
                var clamped = Math.Max(height, 1);
                Assert.Equal(new[] { 400, clamped, 400, clamped }, state);
            }
        }
    }
}
