/*
 * Runs a catching game: after a delay that shrinks as catches grow, a random launcher plays its
 * launch animation while holding a new bullet. After that launcher's launchTime the bullet gets an
 * angled falling velocity toward the catcher's side. Update_This measures each tracked bullet's xy
 * distance to the catcher, and a catch counts, feeds the progress bars, and either wins at
 * maxCount or starts the next round. A bullet killed off screen counts as a fail and starts the
 * next round unless the game has finished, so each round ends by starting the following one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One launch point: its animator gets the "launch" trigger, the bullet waits at its transform, the
/// optional clip plays there, and launchTime is the number of seconds from trigger to release.
/// </summary>
[Serializable]
public class GameCatchLauncher
{
    public Animator anime;
    public Transform launcher;
    public AudioClipLocalized audio;
    public float launchTime = 0.5f;
}

public class GameCatch : Game
{
    /// <summary>
    /// Bounds in seconds for the wait before each round; Delay moves from the max toward the min as
    /// catches grow.
    /// </summary>
    public float launchDelayMin = 1f;
    public float launchDelayMax = 3f;
    /// <summary>
    /// Launch angle in degrees above horizontal, picked at random in this range and turned into
    /// radians in Launch.
    /// </summary>
    public float bulletAngleFrom = 45f;
    public float bulletAngleTo = 60f;
    public float bulletSpeedFrom = 200f;
    public float bulletSpeedTo = 300f;

    public List<GameCatchLauncher> launchers;
    public List<GameObject> bulletsProtos;
    /// <summary>
    /// When true each bullet prototype is drawn from a Randomizer; otherwise CreateBullet cycles
    /// through bulletsProtos in order.
    /// </summary>
    public bool bulletsRandom = false;
    public GameObject catcher;
    /// <summary>
    /// A bullet counts as caught when its xy distance to the catcher is below this value; z is
    /// ignored.
    /// </summary>
    public float catcherRadius = 50f;
    public int maxCount = 10;
    public List<AudioClipLocalized> onCatchAudio;

    public List<ProgressBar> progresses;

    private Randomizer rndLauncher = null;
    private Randomizer rndBullet = null;
    /// <summary>
    /// Next prototype index in cycling mode; in random mode it is overwritten before each use.
    /// </summary>
    private int bulletIndex = 0;
    private int count = 0;
    /// <summary>
    /// Bullets that have been launched; created on the first launch, so it stays null until then.
    /// </summary>
    private List<GameObject> bullets;

    /// <summary>
    /// rndBullet is created only in random mode, and its being non-null is the switch CreateBullet
    /// tests.
    /// </summary>
    protected override void Init()
    {
        if(bulletsRandom)
        {
            rndBullet = new Randomizer(bulletsProtos.Count);
        }
        rndLauncher = new Randomizer(launchers.Count);

        foreach(var progressBar in progresses)
        {
            // Each bar starts empty with maxCount as its full value, matching the catch count that
            // wins.
            progressBar.Set(0, maxCount);
        }
    }

    protected override void StartGame()
    {
        base.StartGame();
        StartRound();
    }

    private float Delay
    {
        get {
            // Launch delay falls linearly from launchDelayMax to launchDelayMin as catches grow,
            // e.g. 3, 1, count 5 of 10 gives 2 seconds (the product is a float before the division).
            return launchDelayMax + (launchDelayMin - launchDelayMax) * count / maxCount;
        }
    }

    private void StartRound()
    {
        StartCoroutine(IEStartRound(Delay));
    }

    /// <summary>
    /// In cycling mode with three prototypes the indices run 0, 1, 2, 0; in random mode the
    /// increment after the pick is harmless because the next call overwrites it.
    /// </summary>
    private GameObject CreateBullet()
    {
        if(rndBullet != null)
        {
            bulletIndex = rndBullet.GetRandom();
        }
        var proto = bulletsProtos[bulletIndex];
        ++bulletIndex;
        if(bulletIndex >= bulletsProtos.Count) {
            bulletIndex = 0;
        }

        var obj = Instantiate(proto);
        // The new bullet is parented to the game at first; IEStartRound moves it under the chosen
        // launcher.
        obj.transform.SetParent(transform);
        return obj;
    }

    private IEnumerator IEStartRound(float delay)
    {
        // Waits the delay computed when the round was scheduled, so a catch made during the wait
        // does not shorten it.
        yield return new WaitForSeconds(delay);

        // create bullet

        var bullet = CreateBullet();

        // prepare launcher
        int launcherIndex = rndLauncher.GetRandom();
        var launcher = launchers[launcherIndex];
        // Parking the bullet at the launcher's local origin makes it follow the launcher while the
        // launch animation plays.
        bullet.transform.SetParent(launcher.launcher.transform);
        bullet.transform.localPosition = Vector3.zero;
        launcher.anime.SetTrigger("launch");
        if(launcher.audio != null)
        {
            PlayAudio(launcher.launcher.gameObject, launcher.audio.audioClip);
        }
        // The actual release waits for this launcher's launchTime so the bullet leaves in step
        // with the animation.
        StartCoroutine(IELaunch(launcher.launchTime, launcher.launcher.gameObject, bullet));
    }

    private IEnumerator IELaunch(float delay, GameObject launcher, GameObject bullet)
    {
        yield return new WaitForSeconds(delay);

        Launch(launcher, bullet);
    }

    /// <summary>
    /// Turns a parked bullet into a falling projectile, hands it back to the game's transform and
    /// starts tracking it for catch checks.
    /// </summary>
    private void Launch(GameObject launcher, GameObject bullet)
    {
        // add falling
        var fall = bullet.AddComponent<ObjectFallSimple>();
        // compute velocity
        float angle = UnityEngine.Random.Range(bulletAngleFrom, bulletAngleTo) * Mathf.PI / 180f;
        float speed = UnityEngine.Random.Range(bulletSpeedFrom, bulletSpeedTo);
        // A launcher to the right of the catcher (positive x difference) gives -1, so the bullet
        // flies left toward the catcher, and the reverse for one on the left.
        var dir = -Mathf.Sign(launcher.transform.position.x - catcher.transform.position.x);
        // For example 60 degrees, speed 200 and dir -1 give roughly (-100, 173.2, 0).
        var velo = new Vector3(Mathf.Cos(angle) * dir, Mathf.Sin(angle), 0) * speed;
        fall.addVelocity(velo);
        fall.StartFall();
        // A bullet that leaves the screen is killed and reported through OnBulletLost, which is
        // how a miss is detected.
        fall.killOutside = true;
        fall.onKillAction = OnBulletLost;

        // attach to parent
        bullet.transform.SetParent(transform);
        var posBullet = bullet.transform.position;
        // Only z is changed, to the catcher's depth; x and y stay at the release point.
        posBullet.z = catcher.transform.position.z;
        bullet.transform.position = posBullet;

        // add to list
        if(bullets == null) {
            bullets = new List<GameObject>();
        }

        bullets.Add(bullet);

        Debug.Log("launch to: a=" + angle + " s=" + speed + " velo=" + velo.ToString());
        Debug.DrawRay(bullet.transform.position, velo.normalized * 200f, Color.red, Delay);
    }

    /// <summary>
    /// A miss adds one fail, reports the running total, and keeps the game going with a new round
    /// unless it has already ended.
    /// </summary>
    private void OnBulletLost(int id)
    {
        Debug.Log("bullet lost");
        failsCount++;
        OutFail(failsCount);

        if (!finished)
        {
            StartRound();
        }
    }

    private void AddProgress(GameObject obj)
    {
        foreach(var progressBar in progresses)
        {
            progressBar.Add(obj);
        }
    }

    /// <summary>
    /// Caught bullets are destroyed and compare equal to null under Unity's object equality, so the
    /// null check skips them on later frames.
    /// </summary>
    protected override void Update_This()
    {
        if(bullets != null)
        {
            List<GameObject> forDelete = null;
            foreach(var bullet in bullets)
            {
                if(bullet != null)
                {
                    // Catch test in the xy plane only: for example a bullet 40 units from the
                    // catcher with catcherRadius 50 is caught.
                    if(((Vector2)bullet.transform.position - (Vector2)catcher.transform.position).magnitude < catcherRadius)
                    {
                        count++;
                        AddProgress(bullet);
                        Destroy(bullet);

                        // A random clip from onCatchAudio plays at the catcher; an empty or null
                        // list plays nothing.
                        if (onCatchAudio != null && onCatchAudio.Count > 0)
                        {
                            int index = UnityEngine.Random.Range(0, onCatchAudio.Count);
                            PlayAudio(catcher, onCatchAudio[index].audioClip);
                        }

                        // Reaching maxCount wins instead of starting another round, so no bullet
                        // follows the last catch.
                        if(count >= maxCount)
                        {
                            GameWin();
                        }
                        else
                        {
                            StartRound(); // next
                        }

                    }
                    else
                    {
                        if(forDelete == null)
                        {
                            forDelete = new List<GameObject>();
                        }
                        forDelete.Add(bullet);
                    }

                }
            } // ..foreach
        }
    }
} // ..class
