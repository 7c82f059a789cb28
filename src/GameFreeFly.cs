/*
 * Flies a rigidbody that is pushed by random forces at random intervals, with vertical limits, a
 * cap on how fast force size may change, and a pause when a spring joint is stretched too far. The
 * player can add fixed up or down impulses. The flyer's planar distance from its start fills the
 * progress bar and wins the game at maxDistance. lastImpulse carries the previous force between
 * intervals so each new one can be limited against it.
 */
using UnityEngine;

public class GameFreeFly : Game
{
    public Rigidbody flyer;
    public float forceMin = 100f;
    public float forceMax = 200f;
    public ForceMode forceMode = ForceMode.Force;
    /// <summary>
    /// The x and y of each random direction are drawn separately between these two vectors, then
    /// normalized.
    /// </summary>
    public Vector2 forceDirFrom = new Vector2(1f, -1f);
    public Vector2 forceDirTo = new Vector2(1f, 1f);
    public float yMin = 0f;
    public float yMax = 400f;
    /// <summary>
    /// Bounds in seconds for the wait between random forces.
    /// </summary>
    public float impulseDepayMin = 1f;
    public float impulseDepayMax = 3f;
    /// <summary>
    /// When the spring joint's stretch reaches this distance, random forces pause for
    /// maxJointDistDelay seconds and the current one loses its vertical part.
    /// </summary>
    public float maxJointDist = 500f;
    public float maxJointDistDelay = 5f;
    public float maxRate = 0.25f;
    public float impulseUpDown = 1000f;
    public ProgressBar progress;
    public float maxDistance = 5000f;
    public SegmentsController segs;

    private float nextImpulseTime = -1f;
    private Vector3 flyerStartPos;
    private Vector3 lastImpulse = Vector3.zero;


    protected override void Init()
    {
        flyerStartPos = flyer.transform.position;
        // The segments controller is given the same distance the game must cover.
        segs.distance = maxDistance;
        progress.Set(0, maxDistance);
    }

    public void OnUp()
    {
        flyer.AddForce(Vector3.up * impulseUpDown, ForceMode.Impulse);
    }

    public void OnDown()
    {
        flyer.AddForce(Vector3.down * impulseUpDown, ForceMode.Impulse);
    }

    protected override void Update_This()
    {
        // check next impulse time
        if (Time.time >= nextImpulseTime)
        {
            var delta = Random.Range(impulseDepayMin, impulseDepayMax);
            nextImpulseTime = Time.time + delta;

            var f = Random.Range(forceMin, forceMax);
            var xx = Random.Range(forceDirFrom.x, forceDirTo.x);
            var yy = Random.Range(forceDirFrom.y, forceDirTo.y);
            // At or below yMin the vertical part is made non-negative, and at or above yMax it is
            // made non-positive, which steers the flyer back into the band.
            if(flyer.transform.position.y <= yMin)
            {
                yy = Mathf.Abs(yy);
            }
            if (flyer.transform.position.y >= yMax)
            {
                yy = Mathf.Min(0, yy);
            }
            // For example x 1 and y 1 with f 200 give a force of about (141.4, 141.4).
            var paramsForce = new Vector2(xx, yy).normalized * f;

            // compare impulses and limit changes
            var currImpulse = paramsForce;
            var currSignificance = currImpulse.magnitude;
            var lastSignificance = lastImpulse.magnitude;
            // This guard keeps the division below from dividing by zero when both sizes are zero.
            if(currSignificance > 0 || lastSignificance > 0)
            {
                var rate = Mathf.Abs(currSignificance - lastSignificance);
                // If the impulse size changes by more than maxRate relative to the larger of the
                // two, it moves from the last size by maxRate of the larger, e.g. 100 then 200 with
                // 0.25 gives 150.
                if(rate / Mathf.Max(currSignificance, lastSignificance) > maxRate)
                {
                    // The direction of the new force is kept; only its size is moved one maxRate
                    // step of the larger size away from the last size.
                    currImpulse = currImpulse.normalized * (lastSignificance + Mathf.Sign(currSignificance - lastSignificance) * Mathf.Max(currSignificance, lastSignificance) * maxRate);
                }
            }

            // check joint
            Vector2 dist = Vector2.zero;
            var joint = flyer.GetComponent<SpringJoint>();
            if(joint != null && joint.connectedBody != null)
            {
                // The Vector3 difference is narrowed to x and y, so the stretch is measured in the
                // plane.
                dist = flyer.transform.position - joint.connectedBody.transform.position;
            }
            if (dist.magnitude >= maxJointDist)
            {
                // disable next impulse and y impuls
                nextImpulseTime = Time.time + maxJointDistDelay;
                currImpulse.y = 0;
            }

            // apply currIpulse
            flyer.AddForce(currImpulse, forceMode);

            // The limited force, after any vertical cut, becomes the base for limiting the next
            // one.
            lastImpulse = currImpulse;
        }

        // check for finish
        var distance = ((Vector2)flyer.transform.position - (Vector2)flyerStartPos).magnitude;
        progress.Set(distance);
        if (distance >= maxDistance)
        {
            GameWin();
        }
    }
}
