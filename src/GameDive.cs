/*
 * Runs a diving game: a rigidbody diver is pushed up by a periodic buoyant force and pushed
 * sideways by player input. Bonus objects loop vertically toward the diver's start height, and
 * touching one pushes the diver downward. Depth below the start position drives the progress bar.
 * The game is won when the diver is at least segs.distance deep and within targetRadius of the
 * target. Every bonus is tracked in one list so it can be hit-tested, removed and replaced.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameDive : Game
{
    public SegmentsController segs;
    public Rigidbody diver;
    /// <summary>
    /// Applied as a plain force every forceUpDelay seconds while upward speed is below speedMax.
    /// </summary>
    public Vector3 forceUp = new Vector3(0, 100f, 0);
    public float forceUpDelay = 0.1f;
    /// <summary>
    /// Acceleration applied once per frame in which bonuses are touched; it points down by default,
    /// so bonuses help the dive.
    /// </summary>
    public Vector3 accelerationBonus = new Vector3(0, -100f, 0);
    public float accelerationSide = 100f;
    public float speedMax = 1000f;
    public ProgressBar progress;
    public GameObject bonusProto;
    public float bonusRadius = 50f;
    /// <summary>
    /// Area for a new bonus's x and y before the vertical offset in CreateBonus is added.
    /// </summary>
    public Rect bonusRange;
    public AudioClipLocalized bonusAudio;
    public float bonusSpeedMin = 100f;
    public float bonusSpeedMax = 500f;
    /// <summary>
    /// Number of bonuses that should exist; StartGame creates this many, and CheckBonuses creates
    /// more when fewer remain.
    /// </summary>
    public float bonusCount = 10;
    public float targetRadius = 100f;
    public GameObject target;

    private float nextForceTime = -1f;
    private List<GameObject> bonuses;

    /// <summary>
    /// The diver's world position at Init; depth and the bonuses' travel are measured from its y.
    /// </summary>
    private Vector3 diverBasePos;
    private float _diverRadius;

    protected override void Init()
    {
        // Records the start position before any force moves the diver, and fixes the progress
        // bar's full value at segs.distance.
        diverBasePos = diver.transform.position;
        SetDiverTrigger("up");
        progress.Set(0, segs.distance);
    }

    /// <summary>
    /// Read from the diver's SphereCollider on first use and cached; a zero or negative radius is
    /// read again on the next access.
    /// </summary>
    float diverRadius
    {
        get
        {
            if (_diverRadius <= 0)
            {
                // This is the collider's own radius value, before any transform scale.
                _diverRadius = diver.GetComponent<SphereCollider>().radius;
            }
            return _diverRadius;
        }
    }

    protected override void StartGame()
    {
        // create bonuses
        for(int i = 0; i < bonusCount; ++i)
        {
            CreateBonus(true);
        }

        base.StartGame();
    }

    /// <summary>
    /// Places a bonus at a random x and at a y shifted one segs.distance in the direction of
    /// segs.segsShift.y, plus half that shift, then makes it move in a loop to the diver's start
    /// height.
    /// </summary>
    private void CreateBonus(bool randomPhaze = false)
    {
        var obj = Instantiate(bonusProto);
        obj.transform.SetParent(transform);

        float posX = UnityEngine.Random.Range(bonusRange.xMin, bonusRange.xMax);
        float posY = UnityEngine.Random.Range(bonusRange.yMin, bonusRange.yMax) + Mathf.Sign(segs.segsShift.y) * segs.distance + segs.segsShift.y / 2;
        float posZ = diver.transform.position.z;

        obj.transform.position = new Vector3(posX, posY, posZ);

        // moving
        var move = obj.AddComponent<ObjectMoveTo>();
        // Movement is vertical only, from the spawn height to diverBasePos.y.
        move.moveVector = (diverBasePos.y - obj.transform.position.y) * Vector3.up;
        float speed = UnityEngine.Random.Range(bonusSpeedMin, bonusSpeedMax);
        // The duration comes from the distance and a random speed: for example 2000 units at speed
        // 500 takes 4 seconds.
        move.moveTime = move.moveVector.magnitude / speed;
        move.startOnAwake = true;
        move.loop = true;
        // The bonuses made at game start pass true and get startPhase -1; replacements start at
        // phase 0.
        move.startPhase = randomPhaze ? -1 : 0;

        // add to stack
        if(bonuses == null)
        {
            bonuses = new List<GameObject>();
        }
        bonuses.Add(obj);
    }

    public void OnLeft()
    {
        var scale = diver.transform.localScale;
        // The sign of the x scale mirrors the diver to face left; OnRight sets it positive to face
        // right.
        diver.transform.localScale = new Vector3(-Mathf.Abs(scale.x), scale.y, scale.z);
        // Acceleration mode ignores the rigidbody's mass.
        diver.AddForce(Vector3.left * accelerationSide, ForceMode.Acceleration);
    }

    public void OnRight()
    {
        var scale = diver.transform.localScale;
        diver.transform.localScale = new Vector3(Mathf.Abs(scale.x), scale.y, scale.z);
        diver.AddForce(Vector3.right * accelerationSide, ForceMode.Acceleration);
    }

    protected override void onKeyboardLeft()
    {
        OnLeft();
    }

    protected override void onKeyboardRight()
    {
        OnRight();
    }

    void OnBonus(float rate = 1f)
    {
        PlayAudio(bonusAudio.audioClip);

        diver.AddForce(accelerationBonus, ForceMode.Acceleration);
    }

    /// <summary>
    /// The down key is overridden with an empty body, so it does nothing in this game.
    /// </summary>
    protected override void onKeyboardDown()
    {
    }

    /// <summary>
    /// Collects every bonus touching the diver, applies one bonus push for the whole set, then
    /// removes and destroys them, and finally spawns new bonuses when fewer than bonusCount remain.
    /// </summary>
    private void CheckBonuses()
    {
        HashSet<GameObject> destroied = null;

        if (bonuses != null)
        {
            foreach (var bonus in bonuses)
            {
                // Touch test in the xy plane: for example bonusRadius 50 and a diver radius of 30
                // count any bonus closer than 80.
                if(((Vector2)bonus.transform.position - (Vector2)diver.transform.position).magnitude < bonusRadius + diverRadius)
                {
                    if (destroied == null)
                    {
                        destroied = new HashSet<GameObject>();
                    }
                    destroied.Add(bonus);
                }
            }
        }

        // Removal happens after the loop because changing bonuses inside its own foreach would
        // throw.
        if(destroied != null)
        {
            OnBonus(destroied.Count);

            foreach (var bonus in destroied)
            {
                bonuses.Remove(bonus);
                Destroy(bonus.gameObject);
            }
        }

        // create missing
        if (bonuses.Count < bonusCount)
        {
            for(int i = 0; i < bonusCount - bonuses.Count; ++i)
            {
                CreateBonus();
            }
        }
    }

    /// <summary>
    /// The last trigger sent to the diver's animator, so the same trigger is not sent again every
    /// interval.
    /// </summary>
    string currDiverTrogger = null;

    private void SetDiverTrigger(string trigger)
    {
        if(currDiverTrogger != trigger)
        {
            currDiverTrogger = trigger;
            var anime = diver.GetComponent<Animator>();
            if(anime != null)
            {
                anime.SetTrigger(trigger);
            }
        }
    }

    /// <summary>
    /// Runs once per forceUpDelay seconds rather than every frame, because nextForceTime is pushed
    /// forward after each pass.
    /// </summary>
    protected override void Update_This_Always()
    {
        if(Time.time >= nextForceTime)
        {
            if(diver.velocity.y < speedMax)
            {
                diver.AddForce(forceUp, ForceMode.Force);
            }

            // Caps the diver's overall speed at speedMax while keeping its direction.
            if(diver.velocity.magnitude > speedMax)
            {
                diver.velocity = diver.velocity.normalized * speedMax;
            }

            // The diver switches to the "down" animation only when sinking faster than a twentieth
            // of speedMax, for example 50 with speedMax 1000.
            if (diver.velocity.y < -speedMax / 20f)
            {
                SetDiverTrigger("down");
            }
            else
            {
                SetDiverTrigger("up");
            }

            nextForceTime = Time.time + forceUpDelay;
        }
    }

    protected override void Update_This()
    {
        CheckBonuses();

        // Positive when the diver is below its start height; the bar is set to this value each
        // frame.
        float depth = diverBasePos.y - diver.transform.position.y;
        progress.Set(depth);
        if(depth >= segs.distance)
        {
            // Reaching full depth is not enough on its own: the diver must also be within
            // targetRadius of the target in the xy plane.
            if (((Vector2)target.transform.position - (Vector2)diver.transform.position).magnitude < targetRadius)
            {
                target.SetActive(false);
                GameWin();
            }
        }
    }
} // ..class
