using System;
using Color = Da.Shared.Color;

namespace Da
{
    public static partial class Helpers
    {
        /// <summary>The network's colours: gray for what has no colour, a palette for WBS nodes and calendars, a gradient for dates.</summary>
        public static class Colors
        {
            public static readonly Color gray = Color.FromArgb(190, 190, 190);

            /// <summary>Twelve colours apart from each other, taken in turn.</summary>
            public static readonly Color[] palette =
            {
                Color.FromArgb(141, 211, 199), Color.FromArgb(255, 237, 111), Color.FromArgb(190, 186, 218), Color.FromArgb(251, 128, 114),
                Color.FromArgb(128, 177, 211), Color.FromArgb(253, 180, 98), Color.FromArgb(179, 222, 105), Color.FromArgb(252, 205, 229),
                Color.FromArgb(188, 128, 189), Color.FromArgb(204, 235, 197), Color.FromArgb(255, 255, 179), Color.FromArgb(217, 217, 217),
            };

            /// <summary>A colour from blue (0) through green and yellow to red (1): the hue falls from 240° to 0°.</summary>
            public static Color gradient(double t)
            {
                var hue = 240.0 * (1.0 - Math.Clamp(t, 0.0, 1.0));
                const double s = 0.6, v = 0.95;
                var c = v * s;
                var x = c * (1 - Math.Abs(hue / 60.0 % 2 - 1));
                var (r, g, b) = (int)(hue / 60.0) switch
                {
                    0 => (c, x, 0.0),
                    1 => (x, c, 0.0),
                    2 => (0.0, c, x),
                    3 => (0.0, x, c),
                    _ => (x, 0.0, c),
                };
                var m = v - c;
                return Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
            }
        }
    }
}
