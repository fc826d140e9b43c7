/*
 * Collects positions and colors in two parallel lists and draws them as quads through GL
 * client-side vertex and color arrays. Callers add one color per vertex, in the same order, with
 * four vertices per quad, and then call Render. Clear empties both lists before the next build.
 */
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Pixels3d
{
    /// <summary>
    /// Holds only three floats, so an array of these is tightly packed and GL can read it with
    /// stride 0.
    /// </summary>
    public struct VertexColor
    {
        /// <summary>
        /// Fields are declared in R, G, B order, as GL reads a colour array.
        /// </summary>
        public float R, G, B;

        public VertexColor(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    /// <summary>
    /// Holds only three packed floats; GL reads each element as one position with stride 0.
    /// </summary>
    public struct Vertex
    {
        public float X, Y, Z;

        public Vertex(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
    

    public class RenderBuffer
    {
        public RenderBufferVertexList VertexList = new RenderBufferVertexList();
        public RenderBufferColorList ColorList = new RenderBufferColorList();
        

        /// <summary>
        /// Sends positions and colors to GL, index-aligned, and draws them.
        /// </summary>
        public void Render()
        {
            // Color i pairs with vertex i, so the color list needs at least as many entries as the
            // vertex list.
            var list = VertexList.ToArray();
            var colorList = ColorList.ToArray();

            GL.VertexPointer<Vertex>(3, VertexPointerType.Float, 0, list);
            GL.ColorPointer<VertexColor>(3, ColorPointerType.Float, 0, colorList);
            
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.EnableClientState(ArrayCap.ColorArray);

            // Each four consecutive vertices form one quad; GL does not draw a trailing group of
            // fewer than four.
            GL.DrawArrays(BeginMode.Quads, 0, list.Length);

            // Switching the client arrays off keeps later draws from reading these arrays.
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.ColorArray);
        }

        public void Clear()
        {
            VertexList.Clear();
            ColorList.Clear();
        }

        public void AddVertex(Vertex vertex)
        {
            VertexList.Add(vertex);
        }

        public void AddColor(VertexColor color)
        {
            ColorList.Add(color);
        }

        public void AddColor(PixelColor color)
        {
            // Copies the R, G and B of a PixelColor into a VertexColor.
            AddColor(new VertexColor(color.R, color.G, color.B));
        }
    }

    public class RenderBufferVertexList : List<Vertex>
    {

    }

    public class RenderBufferColorList : List<VertexColor>
    {

    }
}
