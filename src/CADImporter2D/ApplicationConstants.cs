/*
 * Shared helpers for the CAD importer: converts a System.Drawing colour from the CAD library into a
 * Unity colour.
 */
using UnityEngine;

namespace CADImporter2D
{
    public static class ApplicationConstants
    {
        /// <summary>
        /// 0..255 channels (alpha included) to Unity's 0..1 floats.
        /// </summary>
        public static Color GetUnityColor(System.Drawing.Color c)
        {
            return new Color(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        }
    }
}
