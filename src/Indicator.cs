using UnityEngine;

/// <summary>
/// An on/off lamp: shows objOn when on, objOff when off.
/// </summary>
public class Indicator : MonoBehaviour {
    public GameObject objOn;
    public GameObject objOff;

    public void SetOn(bool on) {
        if (objOn != null) objOn.SetActive(on);
        if (objOff != null) objOff.SetActive(!on);
    }
}
