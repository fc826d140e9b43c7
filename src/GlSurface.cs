/*
 * Drives an OpenTK GLControl as a 3D view that orbits the origin. SetControl attaches the resize
 * and wheel handlers and runs Resize once to set the viewport and a perspective projection. The
 * wheel changes the camera distance held in zoom. The host forwards MouseDown, MouseMove and
 * MouseUp, which turn left-button drags into the angleX and angleY rotations. Render reads these
 * fields each frame, draws PixelList.CurrentList and swaps buffers. SetControl must run before
 * Render or the mouse methods, since all of them use Control.
 */
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System.Windows.Forms;
using System.Drawing;

namespace Pixels3d
{
    public class GlSurface
    {
        public static GlSurface Instance = new GlSurface();
        public float AspectRatio = 1.0f;
        public float angle = 0;
        public float angleX = 0;
        public float angleY = 0;
        public bool dragging = false;
        /// <summary>
        /// Camera distance from the origin along the Z axis. From its start of 50, the wheel keeps
        /// it at 5 or above.
        /// </summary>
        public float zoom = 50;
        /// <summary>
        /// Last drag position, in the flipped coordinates from ScreenPointToGlPoint. MouseMove
        /// turns the view by the distance to the new position, then replaces this value.
        /// </summary>
        public PointF dragPos;

        public GlSurface()
        {
            GL.MatrixMode(MatrixMode.Projection);
            // Clearing depth to the far value 1.0 lets depth testing hide farther fragments behind
            // nearer ones, whatever order they are drawn in.
            GL.ClearDepth(1.0);
            
            GL.Enable(EnableCap.DepthTest);
            GL.DepthMask(true);
        }


        public OpenTK.GLControl Control;

        public void SetControl(OpenTK.GLControl control)
        {
            Control = control;

            this.Control.Resize += new System.EventHandler(this.Resize);
            this.Control.MouseWheel += new MouseEventHandler(Control_MouseWheel);
            // Runs the handler once, so the viewport and projection are set before any resize
            // event arrives.
            this.Resize(this, null);
        }

        private void Control_MouseWheel(object sender, MouseEventArgs e)
        {
            // Wheel down moves the camera away by 5 units per notch, any other delta moves it
            // closer, but never onto the origin it looks at.
            if (e.Delta < 0)
            {
                zoom += 5;
            }
            else if (zoom > 5)
            {
                zoom -= 5;
            }
        }

        public PointF ControlPointToGlPoint(PointF point, Control control)
        {
            // Maps X from 0..Width to -1..1 and Y from 0..Height to 0..2. For a width of 400, X
            // 100 gives -0.5. Only differences between points are used, so the Y range does not
            // shift the view.
            var glX = -1 + point.X * 2 / control.Width;
            var glY = 0 + point.Y * 2 / control.Height;
            return new PointF(glX, glY);
        }

        public static PointF ScreenPointToGlPoint(PointF pointF)
        {
            // Flips Y so that up on screen is positive: a value of 0 (top) becomes 1, and 2
            // (bottom) becomes -1.
            return new PointF(pointF.X, (1.0f - pointF.Y));
        }

        public void MouseDown(MouseEventArgs e)
        {
            // Checks the buttons held right now rather than e.Button, so a drag starts only while
            // the left button is down.
            if ((System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
            {
                dragging = true;
                dragPos = ScreenPointToGlPoint(ControlPointToGlPoint(new Point(e.X, e.Y), Control));
            }
        }
        public void MouseUp(MouseEventArgs e)
        {
            if ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
            {
                dragging = false;
            }
        }
        public void MouseMove(MouseEventArgs e)
        {
            if ((System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left && dragging == true)
            {
                var currentPos = ScreenPointToGlPoint(ControlPointToGlPoint(new Point(e.X, e.Y), Control));
                // Turns by the offset from the last position only, so the view tracks the mouse.
                var deltaX = dragPos.X - currentPos.X;
                var deltaY = dragPos.Y - currentPos.Y;
                dragPos = currentPos;

                // Each unit of offset turns the view 2 degrees. A drag across the full width is an
                // offset of 2, which turns the view 4 degrees.
                angleX += deltaX * 2;
                angleY += deltaY * 2;
            }
        }

        public void Render(
            )
        {
            // Puts the camera on the positive Z axis at distance zoom, looking at the origin with
            // Y up. Loading this matrix replaces the previous frame's model-view.
            Matrix4 lookat = Matrix4.LookAt(0, 0, zoom, 0, 0, 0, 0, 1, 0);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadMatrix(ref lookat);

            // The Y-axis turn is issued last, so it acts on vertices first, before the X-axis
            // tilt. Horizontal drags spin about Y; vertical drags tilt about X.
            GL.Rotate(angleY, 1.0f, 0.0f, 0.0f);
            GL.Rotate(-angleX, 0.0f, 1.0f, 0.0f);

            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);

            PixelList.CurrentList.Render();

            Control.SwapBuffers();

        }

        public void GluPerspective(double fovy, double aspect, double zNear, double zFar)
        {
            double xmin, xmax, ymin, ymax;

            // fovy*PI/360 is half the vertical field in radians. For fovy 90 and zNear 1, ymax is
            // tan(45°) = 1. An aspect of 1.5 then gives x from -1.5 to 1.5.
            ymax = zNear * System.Math.Tan(fovy * System.Math.PI / 360.0);
            ymin = -ymax;
            xmin = ymin * aspect;
            xmax = ymax * aspect;

            // Frustum multiplies the current matrix, which is why Resize loads the identity first.
            GL.Frustum(xmin, xmax, ymin, ymax, zNear, zFar);
        }

        public void Resize(
            object sender,
            EventArgs e
            )
        {
            // A zero height would make the aspect ratio divide by zero, so the client height is
            // raised to 1.
            if (Control.ClientSize.Height == 0)
                Control.ClientSize = new System.Drawing.Size(Control.ClientSize.Width, 1);
            GL.Viewport(0, 0, Control.ClientSize.Width, Control.ClientSize.Height);

            // Uses the client size, as the viewport does.
            var aspectRatio = (float)Control.ClientSize.Width / Control.ClientSize.Height;
            GL.MatrixMode(MatrixMode.Projection);            
            GL.LoadIdentity();
            // Uses a 90-degree vertical field. Geometry nearer than 1 or farther than 500 units
            // from the camera is clipped.
            GluPerspective(90, aspectRatio, 1.0, 500.0);
            

        }
    }
}
