/*
 * Holds one navigation-mesh triangle. Its constructor precomputes what is needed to test a point
 * against it in the XZ plane: the edge vectors from A, their dot products, the inverse barycentric
 * denominator, the height steps to C and B, and an XZ bounding Rect. GetShadowHeight then solves
 * for the point's weights and, when the point lies inside the triangle or on an edge, interpolates
 * the height.
 */
using UnityEngine;

public class NavMeshTriangle
{
    public Vector3 A, B, C;
    public Rect Bound;
    private Vector2 v0, v1;
    private float deltaH0, deltaH1;

    private Vector2 A2;
    private float dot00, dot01, dot11;
    private float inverDeno;

    public NavMeshTriangle(Vector3 a, Vector3 b, Vector3 c)
    {
        A = a;
        B = b;
        C = c;
        A2 = new Vector2(a.x, a.z);
        v0 = new Vector2(c.x, c.z) - A2;
        v1 = new Vector2(b.x, b.z) - A2;
        dot00 = Vector2.Dot(v0, v0);
        dot01 = Vector2.Dot(v0, v1);
        dot11 = Vector2.Dot(v1, v1);
        inverDeno = 1.0f / (dot00 * dot11 - dot01 * dot01);

        deltaH0 = c.y - a.y;
        deltaH1 = b.y - a.y;

        var minX = Mathf.Min(a.x, b.x, c.x);
        var maxX = Mathf.Max(a.x, b.x, c.x);
        var minZ = Mathf.Min(a.z, b.z, c.z);
        var maxZ = Mathf.Max(a.z, b.z, c.z);
        Bound = Rect.MinMaxRect(minX, minZ, maxX, maxZ);
    }

    /// <summary>
    /// 返回阴影层高度
    /// </summary>
    /// <param name="p"></param>
    /// <returns></returns>
    public bool GetShadowHeight(Vector2 p, out float h)
    {
        Vector2 v2 = p - A2;
        float v0v2 = Vector2.Dot(v0, v2);
        float v1v2 = Vector2.Dot(v1, v2);
        float u = (dot11 * v0v2 - dot01 * v1v2) * inverDeno;
        if (u < 0 || u > 1)
        {
            h = float.MinValue;
            return false;
        }
        float v = (dot00 * v1v2 - dot01 * v0v2) * inverDeno;
        if (v < 0 || v > 1)
        {
            h = float.MinValue;
            return false;
        }
        if (u + v > 1)
        {
            h = float.MinValue;
            return false;
        }
        // u weighs C and v weighs B; for A=(0,0,0), B=(2,4,0), C=(0,8,2) and p=(1,1), u = v = 0.5
        // and h = 0.5*8 + 0.5*4 = 6.
        h = A.y + u * deltaH0 + v * deltaH1;
        return true;
    }
}
