/*
 * Triangulates one polygon outline (its x and y; z is ignored) by handing it on to Earcut. Returns the
 * vertex indices of the triangles, three per triangle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CADImporter2D
{
    public class Triangulator
    {
        private readonly Vector3[] points;

        public Triangulator(Vector3[] points)
        {
            this.points = points ?? new Vector3[0];
        }

        public int[] Triangulate()
        {
            List<double> data = new List<double>(points.Length * 2);
            foreach (Vector3 p in points)
            {
                data.Add(p.x);
                data.Add(p.y);
            }
            return Earcut.Tessellate(data, new List<int>()).ToArray();
        }
    }
}
