using System;
using System.Windows.Forms;

namespace Pixels3d
{
    /// <summary>
    /// The window: a GLControl filling it, joined to GlSurface once the control's GL context exists.
    /// </summary>
    public class MainForm : Form
    {
        public OpenTK.GLControl GlControl = new OpenTK.GLControl();

        public MainForm()
        {
            GlControl.Dock = DockStyle.Fill;
            Controls.Add(GlControl);
            GlControl.Load += new EventHandler(GlControl_Load);
        }

        private void GlControl_Load(object sender, EventArgs e)
        {
            // Only here is the control's context current, as GlSurface's constructor needs.
            var surface = GlSurface.Instance;
            surface.SetControl(GlControl);
            GlControl.Paint += (s, a) => surface.Render();
            GlControl.MouseDown += (s, a) => surface.MouseDown(a);
            GlControl.MouseUp += (s, a) => surface.MouseUp(a);
            GlControl.MouseMove += (s, a) =>
            {
                surface.MouseMove(a);
                if (surface.dragging)
                {
                    GlControl.Invalidate();
                }
            };
            // GlSurface changes the zoom on the wheel but does not redraw.
            GlControl.MouseWheel += (s, a) => GlControl.Invalidate();
        }
    }
}
