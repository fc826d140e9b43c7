using System.Collections.Generic;
using System.Drawing;

namespace Pixels3d
{
    /// <summary>
    /// The pixels of a picture, row by row from the top, each drawn as a square of 1 unit centred
    /// on the origin.
    /// </summary>
    public class PixelList : List<PixelColor>
    {
        public static PixelList CurrentList = new PixelList();
        public int Width;
        public int Height;

        public static PixelList FromFile(string path)
        {
            var list = new PixelList();
            using (var bitmap = new Bitmap(path))
            {
                list.Width = bitmap.Width;
                list.Height = bitmap.Height;
                for (var y = 0; y < bitmap.Height; y++)
                {
                    for (var x = 0; x < bitmap.Width; x++)
                    {
                        var color = bitmap.GetPixel(x, y);
                        list.Add(new PixelColor(color.R / 255f, color.G / 255f, color.B / 255f));
                    }
                }
            }
            return list;
        }

        public void Render()
        {
            var buffer = new RenderBuffer();
            for (var i = 0; i < Count; i++)
            {
                // GL's Y grows upward, so the picture's top row gets the highest Y.
                var left = i % Width - Width / 2f;
                var top = Height / 2f - i / Width;
                buffer.AddVertex(new Vertex(left, top, 0));
                buffer.AddVertex(new Vertex(left, top - 1, 0));
                buffer.AddVertex(new Vertex(left + 1, top - 1, 0));
                buffer.AddVertex(new Vertex(left + 1, top, 0));
                for (var corner = 0; corner < 4; corner++)
                {
                    buffer.AddColor(this[i]);
                }
            }
            buffer.Render();
        }
    }
}
