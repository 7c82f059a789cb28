using UnityEngine;

/// <summary>
/// A bar filled to value/max. Its frame is this object's local space: the bar starts at x 0 and
/// is length long; star marks and added objects are placed along it.
/// </summary>
public class ProgressBar : MonoBehaviour {
    /// <summary>
    /// The fill, with its pivot at the start of the bar: its x scale is set to value/max.
    /// </summary>
    public Transform bar;
    /// <summary>
    /// Star marks, children of this object, placed at the values given to SetStars.
    /// </summary>
    public Transform[] marks;
    public float length = 1f;

    public float value;
    public float max = 1f;

    public void Set(float value) {
        this.value = value;
        if (bar != null) {
            Vector3 scale = bar.localScale;
            scale.x = Rate(value);
            bar.localScale = scale;
        }
    }

    public void Set(float value, float max) {
        this.max = max;
        Set(value);
    }

    public void SetStars(float a, float b, float c) {
        float[] values = { a, b, c };
        for (int i = 0; i < marks.Length && i < values.Length; i++) {
            Vector3 pos = marks[i].localPosition;
            pos.x = length * Rate(values[i]);
            marks[i].localPosition = pos;
        }
    }

    /// <summary>
    /// Moves the bar on by one and shows a still copy of a caught object there; the original may be
    /// destroyed right after (GameCatch).
    /// </summary>
    public void Add(GameObject obj) {
        Set(value + 1);
        GameObject copy = Instantiate(obj);
        foreach (MonoBehaviour behaviour in copy.GetComponentsInChildren<MonoBehaviour>()) {
            behaviour.enabled = false;
        }
        copy.transform.SetParent(transform, false);
        copy.transform.localPosition = new Vector3(length * Rate(value), 0f, 0f);
    }

    /// <summary>
    /// value/max within 0..1; 0 when max is not positive.
    /// </summary>
    private float Rate(float v) {
        return max > 0 ? Mathf.Max(0f, Mathf.Min(1f, v / max)) : 0f;
    }
}
