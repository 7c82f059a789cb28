/*
 * Moves a GameObject linearly to a target while fading it to transparent with iTween, then calls
 * an optional callback and, by default, destroys the object. The static Go reuses or adds the
 * component, so repeated calls share one instance and the latest callback and kill flag win.
 */
using UnityEngine;

public class OutFly : MonoBehaviour
{
    bool killOnComplete;
    System.Action<GameObject> onComplete;

    public static OutFly Go(GameObject obj, Vector3 target, float time, System.Action<GameObject> onComplete, bool killOnComplete = true)
    {
        OutFly fly = obj.GetComponent<OutFly>();
        if (fly == null)
        {
            fly = obj.AddComponent<OutFly>();
        }
        fly.Go(target, time, onComplete, killOnComplete);
        return fly;
    }

    public void Go(Vector3 target, float time, System.Action<GameObject> onComplete, bool killOnComplete = true)
    {
        this.killOnComplete = killOnComplete;
        this.onComplete = onComplete;

        // iTween calls GoComplete by name on this object when the move ends, while the fade, which
        // runs for the same time, has no callback.
        iTween.MoveTo(gameObject, iTween.Hash(
            "position", target,
            "time", time,
            "easetype", iTween.EaseType.linear,
            "oncomplete", "GoComplete"
            ));

        iTween.FadeTo(gameObject, iTween.Hash(                   
            "alpha", 0,           
            "time", time,
            "easetype", iTween.EaseType.easeOutCubic
            ));
    }

    void GoComplete()
    {
        if (onComplete != null)
        {
            onComplete(gameObject);
        }
        if (killOnComplete)
        {
            Destroy(gameObject);
        }
    }
}
