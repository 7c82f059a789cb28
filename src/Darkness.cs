using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The full-screen fade: one dark object "DARKNESS" under ROOT, made dark, so each level fades
/// in from it. A fade takes FADE_TIME seconds, then calls back; a new fade replaces a running one
/// and its callback. A fade asked for before the object exists makes it first.
/// </summary>
public static class Darkness {
    public const float FADE_TIME = 0.5f;

    private static Fader fader;

    public static void createDarkness(Action onComplete) {
        GetFader();
        if (onComplete != null) onComplete();
    }

    public static void riseDarkness(Action onComplete) {
        GetFader().FadeTo(1f, onComplete);
    }

    public static void downDarkness(Action onComplete) {
        GetFader().FadeTo(0f, onComplete);
    }

    public static void downDarkness() {
        downDarkness(null);
    }

    private static Fader GetFader() {
        if (fader == null) {
            GameObject obj = new GameObject("DARKNESS");
            if (ROOT.Root != null) obj.transform.SetParent(ROOT.Root.transform);
            obj.AddComponent<Image>().color = new Color(0f, 0f, 0f);
            fader = obj.AddComponent<Fader>();
        }
        return fader;
    }

    /// <summary>
    /// Moves alpha (1 dark, 0 clear) toward the target each frame and calls back on arrival.
    /// </summary>
    public class Fader : MonoBehaviour {
        public float alpha = 1f;

        private float target = 1f;
        private Action onComplete;

        public void FadeTo(float target, Action onComplete) {
            this.target = target;
            this.onComplete = onComplete;
        }

        void Update() {
            float step = Time.deltaTime / FADE_TIME;
            if (alpha < target) alpha = Mathf.Min(target, alpha + step);
            else if (alpha > target) alpha = Mathf.Max(target, alpha - step);

            Image image = GetComponent<Image>();
            if (image != null) {
                Color color = image.color;
                color.a = alpha;
                image.color = color;
            }

            if (alpha == target && onComplete != null) {
                Action action = onComplete;
                onComplete = null;
                action();
            }
        }
    }
}
