// Stand-in for the iTween plug-in: a small tween engine (move, scale, rotate, fade) run by the engine's frame loop.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One running tween: a component on the tweened object, advanced in Update by Time.deltaTime. At the
/// end it sets the exact target, sends oncomplete and removes itself.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        /// <summary>
        /// Only these five of the real iTween's ease types exist in this stub.
        /// </summary>
        linear, easeOutCubic, easeInOutSine, easeInExpo, easeOutExpo
    }

    private enum Kind { Move, Scale, Rotate, Fade }

    private Kind kind;
    private Vector3 from, to;           // position, scale or euler angles
    private float fromAlpha, toAlpha;
    private bool isLocal;
    private float duration, elapsed;
    private EaseType ease;
    private string onComplete;
    private GameObject onCompleteTarget;
    private object onCompleteParams;
    private bool paused, finished;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i].ToString().ToLowerInvariant()] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        bool local = Flag(args, "islocal");
        Vector3 start = local ? target.transform.localPosition : target.transform.position;
        // Only a Vector3 under "position" is read here, whereas the real iTween also accepts a
        // Transform, separate x, y and z values or a path.
        Launch(target, Kind.Move, args, start, (Vector3)args["position"], local);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args, target.transform.localScale, (Vector3)args["scale"], true);
    }

    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        RotateTo(target, Hash("rotation", rotation, "time", time));
    }

    /// <summary>Turns to the euler angles under "rotation" (or "angle"), each axis the short way.</summary>
    public static void RotateTo(GameObject target, Hashtable args)
    {
        bool local = Flag(args, "islocal");
        Vector3 start = Euler(target, local);
        Vector3 end = (Vector3)(args.ContainsKey("rotation") ? args["rotation"] : args["angle"]);
        end = new Vector3(start.x + ShortAngle(start.x, end.x), start.y + ShortAngle(start.y, end.y), start.z + ShortAngle(start.z, end.z));
        Launch(target, Kind.Rotate, args, start, end, local);
    }

    /// <summary>Turns by "amount" full turns per axis (amount * 360 degrees), in local space.</summary>
    public static void RotateBy(GameObject target, Hashtable args)
    {
        Vector3 start = Euler(target, true);
        Launch(target, Kind.Rotate, args, start, start + (Vector3)args["amount"] * 360f, true);
    }

    public static void FadeTo(GameObject target, float alpha, float time)
    {
        FadeTo(target, Hash("alpha", alpha, "time", time));
    }

    /// <summary>Fades the material colour alpha of the object's renderer and its children's.</summary>
    public static void FadeTo(GameObject target, Hashtable args)
    {
        iTween tween = Launch(target, Kind.Fade, args, Vector3.zero, Vector3.zero, false, false);
        tween.fromAlpha = FirstAlpha(target) ?? 1f;
        // An includechildren value of false, which keeps the real iTween from fading children, is
        // ignored here: children are always faded.
        tween.toAlpha = Convert.ToSingle(args["alpha"]);
        tween.StartOrFinish();
    }

    public static void Pause(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween.paused = true;
    }

    public static void Resume(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween.paused = false;
    }

    /// <summary>Stops every tween on the object without sending oncomplete.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            if (!tween.finished)
                tween.Remove();
    }

    private static iTween Launch(GameObject target, Kind kind, Hashtable args, Vector3 from, Vector3 to, bool local, bool start = true)
    {
        // A new tween of a kind replaces the running one of that kind.
        foreach (iTween old in target.GetComponents<iTween>())
            if (old.kind == kind && !old.finished)
                old.Remove();
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.from = from;
        tween.to = to;
        tween.isLocal = local;
        // Of the option keys, only time, easetype and the three oncomplete keys are read; delay,
        // speed, looptype, onstart and onupdate, which the real iTween honours, are ignored.
        tween.duration = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.ease = EaseOf(args["easetype"]);
        tween.onComplete = args["oncomplete"] as string;
        tween.onCompleteTarget = args["oncompletetarget"] as GameObject;
        tween.onCompleteParams = args["oncompleteparams"];
        if (start)
            tween.StartOrFinish();
        return tween;
    }

    /// <summary>A tween of no time ends at once.</summary>
    private void StartOrFinish()
    {
        if (duration <= 0f)
            Finish();
    }

    private void Update()
    {
        if (paused || finished)
            return;
        elapsed += Time.deltaTime;
        if (elapsed >= duration)
            Finish();
        else
            Apply(Ease(ease, elapsed / duration));
    }

    private void Finish()
    {
        Apply(1f);
        Remove();
        if (onComplete == null)
            return;
        GameObject receiver = onCompleteTarget != null ? onCompleteTarget : gameObject;
        if (receiver == null)
            return;
        if (onCompleteParams != null)
            receiver.SendMessage(onComplete, onCompleteParams, SendMessageOptions.DontRequireReceiver);
        else
            receiver.SendMessage(onComplete, SendMessageOptions.DontRequireReceiver);
    }

    private void Remove()
    {
        finished = true;
        Destroy(this);
    }

    private void Apply(float t)
    {
        Transform tr = transform;
        Vector3 v = from + (to - from) * t;
        switch (kind)
        {
            case Kind.Move:
                if (isLocal) tr.localPosition = v; else tr.position = v;
                break;
            case Kind.Scale:
                tr.localScale = v;
                break;
            case Kind.Rotate:
                if (isLocal) tr.localRotation = Quaternion.Euler(v); else tr.rotation = Quaternion.Euler(v);
                break;
            case Kind.Fade:
                SetAlpha(gameObject, fromAlpha + (toAlpha - fromAlpha) * t);
                break;
        }
    }

    private static bool Flag(Hashtable args, string key)
    {
        return args.ContainsKey(key) && (bool)args[key];
    }

    private static Vector3 Euler(GameObject target, bool local)
    {
        return local ? target.transform.localRotation.eulerAngles : target.transform.rotation.eulerAngles;
    }

    /// <summary>The signed turn from one angle to another, between -180 and 180 degrees.</summary>
    private static float ShortAngle(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return d;
    }

    private static EaseType EaseOf(object value)
    {
        if (value is EaseType e)
            return e;
        EaseType parsed;
        // Ease names the real iTween knows but this enum lacks, such as easeInQuad, fall back to
        // easeOutExpo here.
        if (value is string s && Enum.TryParse(s, out parsed))
            return parsed;
        return EaseType.easeOutExpo;
    }

    private static float Ease(EaseType type, float t)
    {
        switch (type)
        {
            case EaseType.linear: return t;
            case EaseType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case EaseType.easeInOutSine: return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
            case EaseType.easeInExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
            default: // easeOutExpo
                return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
        }
    }

    /// <summary>The alpha of the first renderer found, the object's own first; null when there is none.</summary>
    private static float? FirstAlpha(GameObject obj)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null && renderer.material != null)
            return renderer.material.color.a;
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            float? a = FirstAlpha(obj.transform.GetChild(i).gameObject);
            if (a.HasValue)
                return a;
        }
        return null;
    }

    private static void SetAlpha(GameObject obj, float a)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if (renderer != null && renderer.material != null)
        {
            Color c = renderer.material.color;
            c.a = a;
            renderer.material.color = c;
        }
        for (int i = 0; i < obj.transform.childCount; i++)
            SetAlpha(obj.transform.GetChild(i).gameObject, a);
    }
}
