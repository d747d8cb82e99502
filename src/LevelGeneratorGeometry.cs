using UnityEngine;

public partial class LevelGenerator : MonoBehaviour
{
    /// <summary>
    /// True, with the crossing point, when segment a1-a2 crosses segment b1-b2; false when they are
    /// parallel or do not cross.
    /// </summary>
    private bool LineIntersectionPoint(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 point)
    {
        point = Vector2.zero;
        Vector2 a = a2 - a1;
        Vector2 b = b2 - b1;
        float denom = a.x * b.y - a.y * b.x;
        if (Mathf.Abs(denom) < 1e-6f)
        {
            return false;
        }
        Vector2 d = b1 - a1;
        float t = (d.x * b.y - d.y * b.x) / denom;
        float u = (d.x * a.y - d.y * a.x) / denom;
        if (t < 0f || t > 1f || u < 0f || u > 1f)
        {
            return false;
        }
        point = a1 + a * t;
        return true;
    }
}
