// Stand-in for UnityEngine.Rect (Unity engine, not available from a registry).
namespace UnityEngine;

public struct Rect
{
    public float x { get; set; }
    public float y { get; set; }
    public float width { get; set; }
    public float height { get; set; }

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }

    public Vector2 position
    {
        get => new Vector2(x, y);
        set { x = value.x; y = value.y; }
    }

    public Vector2 size
    {
        get => new Vector2(width, height);
        set { width = value.x; height = value.y; }
    }

    public Vector2 center
    {
        get => new Vector2(x + width * 0.5f, y + height * 0.5f);
        set { x = value.x - width * 0.5f; y = value.y - height * 0.5f; }
    }
}
