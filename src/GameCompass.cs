/*
 * Runs a pointing game in which the player must line a rotatable compass up with an arrow to
 * within precision degrees. Init locks touch input and then finishes setup at once in simulator
 * mode, where the arrow gets a fixed random angle and the player turns the compass.
 * InitializeLocation is a coroutine that can switch to compass mode when location and compass
 * services start, and in that mode the arrow follows the device's true heading and the compass
 * rotor is disabled. Each frame after start the arrow is refreshed and the angle between the two
 * rotations decides the win.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameCompass : Game
{
    /// <summary>
    /// Largest angle in degrees between arrow and compass that still counts as aligned.
    /// </summary>
    public float precision = 1f;
    public GameObject arrow;
    public ObjectRotor compass;
    public Animator loading;

    /// <summary>
    /// Optional hint object, shown only when the game starts in simulator mode.
    /// </summary>
    public GameObject helper;

    private InputMode mode = InputMode.None;
    /// <summary>
    /// Zero means no simulator angle has been picked yet; a picked angle is at least 45 degrees in
    /// size, so it is never zero again.
    /// </summary>
    private float arrowSimulatorAngle = 0;

    private enum InputMode
    {
        None,
        Compass,
        Simulator
    }

    protected override void Init()
    {
        compass.enabled = false;
        // Touch stays locked until InitComplete runs, which unlocks it.
        TouchObject.Lock();

        if(helper != null)
        {
            helper.SetActive(false);
        }

        InitComplete(InputMode.Simulator);
    }

    protected override void StartGame()
    {
        base.StartGame();

        if (helper != null && mode == InputMode.Simulator)
        {
            helper.SetActive(true);
        }
    }

    /// <summary>
    /// Falls back to simulator mode when the user has disabled location, when the service is still
    /// initializing after about five one-second waits, or when it reports failure.
    /// </summary>
    public IEnumerator InitializeLocation()
    {
        Debug.Log("..... InitializeLocation");

        if (!Input.location.isEnabledByUser)
        {
            InitComplete(InputMode.Simulator, "......location disabled by user");
            yield break;
        }

        Input.compass.enabled = true;

        Debug.Log(".....start location service");

        // Requests 10 m desired accuracy and a 0.01 m update distance.
        Input.location.Start(10f, 0.01f);

        int maxSecondsToWaitForLocation = 5;
        while (Input.location.status == LocationServiceStatus.Initializing && maxSecondsToWaitForLocation > 0)
        {
            yield return new WaitForSeconds(1);
            maxSecondsToWaitForLocation--;
        }
        if (maxSecondsToWaitForLocation < 1)
        {
            InitComplete(InputMode.Simulator, "!!!! location service timeout !!!!");
            yield break;
        }
        if (Input.location.status == LocationServiceStatus.Failed)
        {
            InitComplete(InputMode.Simulator, "!!!! unable to determine device location !!!!");
            yield break;
        }

        InitComplete(Input.compass.enabled ? InputMode.Compass : InputMode.Simulator, "!!!! location service loaded !!!!");
    }

    /// <summary>
    /// Shared ending for every setup path: stores the mode, hides the loading animation, unlocks
    /// touch and sets the arrow's starting rotation.
    /// </summary>
    private void InitComplete(InputMode mode, string result = null)
    {
        this.mode = mode;

        Debug.Log(result);

        Debug.Log("mode=" + mode +
            " compass=" + Input.compass.enabled +
            " angle=" + Input.compass.trueHeading);

        loading.SetTrigger("hide");

        TouchObject.UnLock();

        // The player-driven rotor is enabled only in simulator mode; in compass mode the device
        // heading moves the arrow instead.
        compass.enabled = mode == InputMode.Simulator;

        arrow.transform.rotation = ArrowRotation();
    }

    /// <summary>
    /// Builds the arrow's rotation about the z axis from either the negated true heading or the
    /// stored simulator angle.
    /// </summary>
    private Quaternion ArrowRotation()
    {
        float angle = 0;
        if(mode == InputMode.Compass)
        {
            angle = -Input.compass.trueHeading;
        } else
        {
            if(arrowSimulatorAngle == 0)
            {
                // The integer overload gives a whole number from 45 to 119; the next line gives it
                // a random sign, so for example 80 may become -80.
                arrowSimulatorAngle = UnityEngine.Random.Range(45, 120);
                arrowSimulatorAngle *= UnityEngine.Random.Range(-1f, 1f) > 0 ? 1f : -1f;
            }
            angle = arrowSimulatorAngle;
        }

        return Quaternion.AngleAxis(angle, Vector3.forward);
    }

    protected override void Update_This()
    {
        if (IsStarted() && !finished && mode != InputMode.None)
        {
            arrow.transform.rotation = ArrowRotation();

            // Quaternion.Angle gives the unsigned difference in degrees, so turning past the arrow
            // in either direction is measured the same way.
            var angle =  Quaternion.Angle(arrow.transform.rotation, compass.transform.rotation);
            if (angle <= precision)
            {
                GameWin();
                // The rotor is disabled after the win so the compass stops turning.
                compass.enabled = false;
            }
        }
    }
} // ..class
