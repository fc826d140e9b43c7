namespace Pixels3d
{
    /// <summary>
    /// A pixel's colour, each channel a float from 0 to 1 as GL reads it.
    /// </summary>
    public struct PixelColor
    {
        public float R, G, B;

        public PixelColor(float r, float g, float b)
        {
            R = r;
            G = g;
            B = b;
        }
    }
}
