using System.Collections.Generic;
using UnityEngine;

namespace meldario
{
    /// <summary>
    /// The color ids of the level data. "999" is the end that matches any color.
    /// </summary>
    public static class ColorDirectory
    {
        static readonly Dictionary<string, Color> colors = new Dictionary<string, Color>
        {
            { "001", new Color(0.91f, 0.30f, 0.24f) },
            { "002", new Color(0.20f, 0.60f, 0.86f) },
            { "003", new Color(0.18f, 0.80f, 0.44f) },
            { "004", new Color(0.95f, 0.77f, 0.06f) },
            { "005", new Color(0.61f, 0.35f, 0.71f) },
            { "999", new Color(0.85f, 0.85f, 0.85f) },
        };

        public static Color GetColor(string id)
        {
            return colors[id];
        }

        /// <summary>
        /// A lit link shows its ring color, lighter.
        /// </summary>
        public static Color GetLineColor(string id)
        {
            return Color.Lerp(colors[id], Color.white, 0.4f);
        }
    }
}
