using System;
using Xamarin.Forms;

namespace CubicBezierEasings
{
    public class easings
    {
        /// <summary>
        /// The cubic-bezier timing curve from (0,0) to (1,1) with the control points given: t is
        /// found for the time on x, and y is returned.
        /// </summary>
        public Easing bezier(double x1, double y1, double x2, double y2)
        {
            Func<double, double, double, double> curve = (t, a, b) => 3 * a * t * (1 - t) * (1 - t) + 3 * b * t * t * (1 - t) + t * t * t;
            return new Easing(x =>
            {
                double low = 0, high = 1, t = x;
                for (int i = 0; i < 40; i++)
                {
                    if (curve(t, x1, x2) < x)
                    {
                        low = t;
                    }
                    else
                    {
                        high = t;
                    }
                    t = (low + high) / 2;
                }
                return curve(t, y1, y2);
            });
        }
    }
}
