// Stand-in for iTween: ValueTo runs a value tween over the player loop's game time and calls the named
// methods (onupdate, oncomplete) on their targets by name, as SendMessage does.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween
{
    sealed class ValueTween
    {
        public GameObject target;
        public object from, to;
        public float start, duration;
        public GameObject updateTarget, completeTarget;
        public string onUpdate, onComplete;
        public object completeParams;
    }

    static readonly List<ValueTween> tweens = new List<ValueTween>();
    static readonly Action update = Update;

    // Pairs of key and value; keys are read without regard to case.
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        // An odd count logs the error and gives an empty table here, where iTween returns null.
        if (args.Length % 2 != 0)
        {
            Debug.LogError("Tween Error: Hash requires an even number of arguments!");
            return table;
        }
        for (int i = 0; i < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    // Keys: from, to (float, Vector2, Vector3 or Color), time or speed (units a second), delay,
    // onupdate / onupdatetarget, oncomplete / oncompletetarget / oncompleteparams.
    public static void ValueTo(GameObject target, Hashtable args)
    {
        // Unlike iTween, which also refuses a hash without onupdate, this stub starts such a tween
        // and only skips the update calls.
        if (target == null || args == null || !args.ContainsKey("from") || !args.ContainsKey("to"))
        {
            Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
            return;
        }
        var t = new ValueTween
        {
            target = target,
            from = args["from"],
            to = args["to"],
            updateTarget = args["onupdatetarget"] as GameObject ?? target,
            completeTarget = args["oncompletetarget"] as GameObject ?? target,
            onUpdate = args["onupdate"] as string,
            onComplete = args["oncomplete"] as string,
            completeParams = args["oncompleteparams"],
        };
        float duration = args.ContainsKey("time") ? Number(args["time"]) : 1f;
        if (args.ContainsKey("speed"))
        {
            float speed = Number(args["speed"]);
            duration = speed > 0 ? Distance(t.from, t.to) / speed : 0f;
        }
        t.duration = Math.Max(0f, duration);
        t.start = Time.time + (args.ContainsKey("delay") ? Number(args["delay"]) : 0f);
        PlayerLoop.AddUpdater(update);
        tweens.Add(t);
    }

    static float Number(object value) => Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

    static float Distance(object from, object to)
    {
        switch (from)
        {
            case Vector2 a when to is Vector2 b: return (b - a).magnitude;
            case Vector3 a when to is Vector3 b: return (b - a).magnitude;
            case Color a when to is Color b: return Mathf.Abs(b.r - a.r) + Mathf.Abs(b.g - a.g) + Mathf.Abs(b.b - a.b) + Mathf.Abs(b.a - a.a);
            default: return Mathf.Abs(Number(to) - Number(from));
        }
    }

    static object Lerp(object from, object to, float k)
    {
        switch (from)
        {
            case Vector2 a when to is Vector2 b: return Vector2.Lerp(a, b, k);
            case Vector3 a when to is Vector3 b: return Vector3.Lerp(a, b, k);
            case Color a when to is Color b: return Color.Lerp(a, b, k);
            default: return Mathf.Lerp(Number(from), Number(to), k);
        }
    }

    static void Update()
    {
        foreach (ValueTween t in tweens.ToArray())
        {
            if (t.target == null)
            {
                tweens.Remove(t);
                continue;
            }
            if (Time.time < t.start) continue;
            // k grows linearly with time because this stub ignores easetype, where iTween eases
            // with easeOutExpo by default.
            float k = t.duration <= 0 ? 1f : Mathf.Clamp01((Time.time - t.start) / t.duration);
            if (!string.IsNullOrEmpty(t.onUpdate) && t.updateTarget != null)
            {
                t.updateTarget.SendMessage(t.onUpdate, Lerp(t.from, t.to, k), SendMessageOptions.DontRequireReceiver);
            }
            if (k < 1f) continue;
            tweens.Remove(t);
            if (!string.IsNullOrEmpty(t.onComplete) && t.completeTarget != null)
            {
                t.completeTarget.SendMessage(t.onComplete, t.completeParams, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
