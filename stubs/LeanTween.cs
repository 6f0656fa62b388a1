// Replacement for the LeanTween tweening library: tweens that run each frame on the engine's clock (rotateZ, scale,
// alpha, value), with completion callbacks, ids and cancelling.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LTDescr
{
    public int id;
    public GameObject gameObject;
    public Action onComplete;
    internal float duration;
    internal float passed;
    internal Action<float> apply;

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }
}

public class LeanTween : MonoBehaviour
{
    static List<LTDescr> tweens = new List<LTDescr>();
    static int nextId;
    static LeanTween runner;

    static LTDescr Add(GameObject go, float duration, Action<float> apply)
    {
        if (runner == null)
        {
            GameObject host = new GameObject("~LeanTween");
            DontDestroyOnLoad(host);
            runner = host.AddComponent<LeanTween>();
        }
        LTDescr d = new LTDescr { id = ++nextId, gameObject = go, duration = duration, apply = apply };
        tweens.Add(d);
        return d;
    }

    public static LTDescr rotateZ(GameObject go, float to, float time)
    {
        Transform t = go.transform;
        float from = t.localEulerAngles.z;
        return Add(go, time, k => t.localEulerAngles = new Vector3(0f, 0f, from + (to - from) * k));
    }

    public static LTDescr scale(GameObject go, Vector3 to, float time)
    {
        Transform t = go.transform;
        Vector3 from = t.localScale;
        return Add(go, time, k => t.localScale = Vector3.Lerp(from, to, k));
    }

    /// <summary>
    /// Fades the sprites of the object and its children.
    /// </summary>
    public static LTDescr alpha(GameObject go, float to, float time)
    {
        SpriteRenderer[] renderers = go.GetComponentsInChildren<SpriteRenderer>();
        float[] from = renderers.Select(r => r.color.a).ToArray();
        return Add(go, time, k =>
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                Color c = renderers[i].color;
                c.a = from[i] + (to - from[i]) * k;
                renderers[i].color = c;
            }
        });
    }

    public static LTDescr value(GameObject go, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Add(go, time, k => callOnUpdate(from + (to - from) * k));
    }

    public static bool isTweening(GameObject go) { return tweens.Any(d => d.gameObject == go); }
    public static bool isTweening(int id) { return tweens.Any(d => d.id == id); }

    public static void cancel(GameObject go) { tweens.RemoveAll(d => d.gameObject == go); }

    public static void cancelAll(bool callComplete)
    {
        List<LTDescr> all = tweens.ToList();
        tweens.Clear();
        if (!callComplete) return;
        foreach (LTDescr d in all)
        {
            if (d.onComplete != null) d.onComplete();
        }
    }

    void Update()
    {
        foreach (LTDescr d in tweens.ToList())
        {
            if (!tweens.Contains(d)) continue;
            if (d.gameObject == null)
            {
                tweens.Remove(d);
                continue;
            }
            d.passed += Time.deltaTime;
            // Progress k rises linearly with elapsed time, and this descriptor offers no way to
            // set an easing curve, unlike LeanTween, whose LTDescr.setEase chooses one.
            float k = d.duration <= 0f ? 1f : Mathf.Clamp01(d.passed / d.duration);
            d.apply(k);
            if (k >= 1f)
            {
                tweens.Remove(d);
                if (d.onComplete != null) d.onComplete();
            }
        }
    }
}
