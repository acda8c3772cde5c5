// Stand-in for LeanTween's LeanColor tween and its LTDescr (asset-store package, not available from a registry).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LTDescr
{
    internal GameObject target;
    internal Color from, to;
    internal float time, elapsed;
    internal Action onComplete;

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    internal void Apply(Color c)
    {
        var graphic = target.GetComponent<Graphic>();
        if (graphic != null) graphic.color = c;
        else if (target.GetComponent<Renderer>() is Renderer r && r != null) r.material.color = c;
    }

    internal Color Current()
    {
        var graphic = target.GetComponent<Graphic>();
        if (graphic != null) return graphic.color;
        return target.GetComponent<Renderer>() is Renderer r && r != null ? r.material.color : Color.white;
    }
}

public static class LeanTweenExt
{
    internal static readonly List<LTDescr> active = new List<LTDescr>();

    public static LTDescr LeanColor(this GameObject gameObject, Color to, float time)
    {
        var tween = new LTDescr { target = gameObject, to = to, time = time };
        tween.from = tween.Current();
        active.Add(tween);
        return tween;
    }
}
