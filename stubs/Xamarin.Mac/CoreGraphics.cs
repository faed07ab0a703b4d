// Stand-in for Xamarin.Mac's CoreGraphics namespace.
namespace CoreGraphics
{
    public struct CGRect
    {
        /// <summary>
        /// Plain double fields here; Xamarin.Mac's CGRect exposes nfloat properties.
        /// </summary>
        public double X, Y, Width, Height;

        public CGRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
