/*
 * Ear-clipping triangulation of a polygon given as flat x,y pairs, with holes. Each hole is joined to
 * the outline by a bridge from its leftmost vertex to a visible outline vertex on its left; then ears
 * (convex corners whose triangle holds no other vertex) are cut off one by one. Returns the vertex
 * indices of the triangles, three per triangle.
 */
using System;
using System.Collections.Generic;

namespace CADImporter2D
{
    public static class Earcut
    {
        private class Node
        {
            public int i;
            public double x, y;
            public Node prev, next;
        }

        /// <param name="data">x0, y0, x1, y1, ...: the outline, then each hole.</param>
        /// <param name="holeIndices">the vertex index at which each hole starts (may be null).</param>
        public static List<int> Tessellate(List<double> data, List<int> holeIndices)
        {
            List<int> triangles = new List<int>();
            int holes = holeIndices == null ? 0 : holeIndices.Count;
            Node outer = Ring(data, 0, holes > 0 ? holeIndices[0] * 2 : data.Count, true);
            if (outer == null)
            {
                return triangles;
            }

            // holes left to right, each bridged into the outline
            List<Node> lefts = new List<Node>();
            for (int h = 0; h < holes; h++)
            {
                Node ring = Ring(data, holeIndices[h] * 2, h + 1 < holes ? holeIndices[h + 1] * 2 : data.Count, false);
                if (ring != null)
                {
                    lefts.Add(Leftmost(ring));
                }
            }
            lefts.Sort((a, b) => a.x.CompareTo(b.x));
            foreach (Node hole in lefts)
            {
                Node bridge = FindBridge(hole, outer);
                if (bridge != null)
                {
                    Split(bridge, hole);
                }
            }

            Clip(outer, triangles);
            return triangles;
        }

        /// <summary>A closed ring of the vertices in [start, end), counter-clockwise if ccw.</summary>
        private static Node Ring(List<double> data, int start, int end, bool ccw)
        {
            end = Math.Min(end, data.Count) & ~1;
            double area = 0;
            for (int i = start, j = end - 2; i < end; j = i, i += 2)
            {
                area += data[j] * data[i + 1] - data[i] * data[j + 1];
            }
            Node last = null;
            bool forward = (area > 0) == ccw;
            for (int k = 0; k < end - start; k += 2)
            {
                int i = forward ? start + k : end - 2 - k;
                Node n = new Node { i = i / 2, x = data[i], y = data[i + 1] };
                if (last == null)
                {
                    n.prev = n.next = n;
                }
                else
                {
                    n.prev = last;
                    n.next = last.next;
                    last.next.prev = n;
                    last.next = n;
                }
                last = n;
            }
            if (last != null && last != last.next && Same(last, last.next))
            {
                Node first = last.next;
                Remove(last);
                last = first.prev;
            }
            return last == null || last.next == last.prev ? null : last.next;
        }

        private static Node Leftmost(Node start)
        {
            Node p = start, left = start;
            do
            {
                if (p.x < left.x || (p.x == left.x && p.y < left.y))
                {
                    left = p;
                }
                p = p.next;
            } while (p != start);
            return left;
        }

        /// <summary>
        /// An outline vertex the hole's leftmost vertex can see: cast a ray to the left, take the
        /// nearest edge it crosses, then the edge's left end, unless an outline vertex inside the
        /// triangle (hole vertex, crossing, that end) makes a smaller angle with the ray.
        /// </summary>
        private static Node FindBridge(Node hole, Node outer)
        {
            double hx = hole.x, hy = hole.y, qx = double.NegativeInfinity;
            Node p = outer, m = null;
            do
            {
                Node q = p.next;
                if (hy <= Math.Max(p.y, q.y) && hy >= Math.Min(p.y, q.y) && p.y != q.y)
                {
                    double x = p.x + (hy - p.y) * (q.x - p.x) / (q.y - p.y);
                    if (x <= hx && x > qx)
                    {
                        qx = x;
                        if (x == hx)
                        {
                            return hy == p.y ? p : hy == q.y ? q : p;
                        }
                        m = p.x < q.x ? p : q;
                    }
                }
                p = p.next;
            } while (p != outer);
            if (m == null)
            {
                return null;
            }

            Node best = m, stop = m;
            double bestTan = double.PositiveInfinity;
            p = m;
            do
            {
                if (hx >= p.x && p.x >= m.x && hx != p.x &&
                    InTriangle(hx, hy, qx, hy, m.x, m.y, p.x, p.y))
                {
                    double tan = Math.Abs(hy - p.y) / (hx - p.x);
                    if (LocallyInside(p, hole) && (tan < bestTan || (tan == bestTan && p.x > best.x)))
                    {
                        best = p;
                        bestTan = tan;
                    }
                }
                p = p.next;
            } while (p != stop);
            return best;
        }

        /// <summary>Joins a hole to the outline: a, b, (hole), b', a', (rest of the outline).</summary>
        private static void Split(Node a, Node b)
        {
            Node a2 = new Node { i = a.i, x = a.x, y = a.y };
            Node b2 = new Node { i = b.i, x = b.x, y = b.y };
            Node an = a.next, bp = b.prev;
            a.next = b;
            b.prev = a;
            a2.next = an;
            an.prev = a2;
            b2.next = a2;
            a2.prev = b2;
            bp.next = b2;
            b2.prev = bp;
        }

        /// <summary>
        /// Cuts ears until one triangle is left. When a whole turn finds none: first drop repeated and
        /// collinear vertices, then take any convex corner, last any corner, so it always ends.
        /// </summary>
        private static void Clip(Node ear, List<int> triangles)
        {
            int pass = 0;
            Node stop = ear;
            while (ear.prev != ear.next)
            {
                Node prev = ear.prev, next = ear.next;
                if (pass == 3 || (Cross(prev, ear, next) > 0 && (pass == 2 || IsEar(ear))))
                {
                    triangles.Add(prev.i);
                    triangles.Add(ear.i);
                    triangles.Add(next.i);
                    Remove(ear);
                    ear = next.next;
                    stop = ear;
                    pass = Math.Min(pass, 1);
                    continue;
                }
                ear = next;
                if (ear == stop)
                {
                    pass++;
                    if (pass == 1)
                    {
                        ear = Filter(ear);
                        stop = ear;
                    }
                }
            }
        }

        private static bool IsEar(Node ear)
        {
            Node a = ear.prev, b = ear, c = ear.next;
            for (Node p = c.next; p != a; p = p.next)
            {
                if (!Same(p, a) && !Same(p, b) && !Same(p, c) && InTriangle(a.x, a.y, b.x, b.y, c.x, c.y, p.x, p.y))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Removes vertices equal to the next one or on a straight line with their neighbours.</summary>
        private static Node Filter(Node start)
        {
            Node p = start;
            bool removed;
            do
            {
                removed = false;
                if (p.next != p.prev && (Same(p, p.next) || Cross(p.prev, p, p.next) == 0))
                {
                    Remove(p);
                    p = start = p.prev;
                    removed = true;
                }
                else
                {
                    p = p.next;
                }
            } while (removed || p != start);
            return start;
        }

        /// <summary>
        /// The diagonal from a towards b starts inside the polygon at a: left of both edges at a convex
        /// corner, left of either at a reflex one (the outline runs counter-clockwise).
        /// </summary>
        private static bool LocallyInside(Node a, Node b)
        {
            if (Cross(a.prev, a, a.next) < 0)
            {
                return Cross(a.prev, a, b) >= 0 || Cross(a, a.next, b) >= 0;
            }
            return Cross(a.prev, a, b) > 0 && Cross(a, a.next, b) > 0;
        }

        private static void Remove(Node p)
        {
            p.next.prev = p.prev;
            p.prev.next = p.next;
        }

        private static bool Same(Node a, Node b)
        {
            return a.x == b.x && a.y == b.y;
        }

        /// <summary>Positive when a, b, c turn left (counter-clockwise).</summary>
        private static double Cross(Node a, Node b, Node c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        /// <summary>p inside triangle a, b, c (either winding) or on its edges.</summary>
        private static bool InTriangle(double ax, double ay, double bx, double by, double cx, double cy, double px, double py)
        {
            double d1 = (bx - ax) * (py - ay) - (by - ay) * (px - ax);
            double d2 = (cx - bx) * (py - by) - (cy - by) * (px - bx);
            double d3 = (ax - cx) * (py - cy) - (ay - cy) * (px - cx);
            return !((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0));
        }
    }
}
