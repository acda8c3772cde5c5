// Stand-in for UnityEngine.Plane (Unity engine, not available from a registry).
namespace UnityEngine;

// The points p with Dot(normal, p) + distance == 0.
public struct Plane
{
    public Vector3 normal { get; set; }
    public float distance { get; set; }

    public Plane(Vector3 inNormal, Vector3 inPoint)
    {
        normal = inNormal.normalized;
        distance = -Vector3.Dot(normal, inPoint);
    }

    public Plane(Vector3 inNormal, float d)
    {
        normal = inNormal.normalized;
        distance = d;
    }

    public Plane(Vector3 a, Vector3 b, Vector3 c)
    {
        normal = Vector3.Cross(b - a, c - a).normalized;
        distance = -Vector3.Dot(normal, a);
    }

    public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(normal, point) + distance;

}
