/*
 * Quadrilateral stored as four corners and the edge vectors between them. Set must be used to
 * change the corners, because it also derives the edges. Intersection checks the point against
 * each edge with a cross product.
 */
using UnityEngine;

class Quad
{
    internal Vector2[] points = new Vector2[4];
    internal Vector2[] dirs = new Vector2[4];

    public Quad() { }

    public Quad(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
    {
        Set(p0, p1, p2, p3);
    }

    public void Set(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
    {
        points[0] = p0;
        points[1] = p1;
        points[2] = p2;
        points[3] = p3;

        dirs[0] = points[0] - points[1];
        dirs[1] = points[1] - points[2];
        dirs[2] = points[2] - points[3];
        dirs[3] = points[3] - points[0];
    }

    /// <summary>
    /// Expects corners in clockwise order with y up. A point on an edge counts as inside, and
    /// counter-clockwise corners make interior points fail.
    /// </summary>
    internal bool Intersection(Vector2 point)
    {
        for (int i = 0; i < 4; i++)
        {
            if (nVec2.Cross(dirs[i], points[i] - point) > 0) return false;
        }
        return true;
    }
}
