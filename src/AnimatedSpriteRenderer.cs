/*
 * Steps through the sprites in caders with a chain of one-shot coroutines. It draws on an Image,
 * or on the SpriteRenderer of the same object when no Image is set. Play shows frame n and starts
 * IENext, which waits, moves n by dir in AddN, and calls Play again while dir is not 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class AnimatedSpriteRenderer : MonoBehaviour {

    public Image image;
    public Sprite[] caders;
    public bool oneWay;

    public bool startOnAwake = true;

    public float caderDelay = 0.04f;
    public float lastCaderDelay = 0.08f;
    public float delay = 2;

    SpriteRenderer sprRenderer;
    IEnumerator nextCoroutine;
    int n;
    int dir;
    
    void Start()
    {
        if (startOnAwake) Play();
    }

    /// <summary>
    /// Frame 0 holds for delay, a pause between cycles. The last frame, while moving forward, holds
    /// for lastCaderDelay, and every other frame holds for caderDelay.
    /// </summary>
    private float getDelay(int n)
    {
        if (n == 0) return delay;
        if (n == caders.Length - 1 && dir > 0) return lastCaderDelay;
        return caderDelay;
    }

    /// <summary>
    /// Past the end, oneWay jumps to frame 0 and the check below turns dir forward again, so 4
    /// frames play 0,1,2,3,0,1. Otherwise n stays on the last frame and plays back:
    /// 0,1,2,3,3,2,1,0,1.
    /// </summary>
    void AddN()
    {
        n += dir;
        if (n > caders.Length - 1)
        {
            if (oneWay)
            {
                this.n = 0;
                this.dir = -1;
            } else
            {
                this.dir = -1;
                this.n = caders.Length - 1;
            }
        }

        if (n == 0 && dir < 0) this.dir = 1;
    }

    public void Play()
    {
        if (dir == 0) this.dir = 1;
        SetCader(this.n);
        nextCoroutine = IENext(getDelay(this.n));
        StartCoroutine(nextCoroutine);
    }

    public void Stop()
    {
        // A zero direction ends the loop at its next step, holding the current frame; Play starts
        // it again.
        this.dir = 0;
    }

    public void Reset()
    {
        this.dir = 0;
        this.n = 0;
        SetCader(0);
    }

    void SetCader(int n)
    {
        if(image != null) {
            image.sprite = caders[n];
        } else {
            if (sprRenderer == null) sprRenderer = GetComponent<SpriteRenderer>();
            sprRenderer.sprite = caders[n];
        }
        
    }

    IEnumerator IENext(float delay)
    {
        yield return new WaitForSeconds(delay);
        StopCoroutine(nextCoroutine);
        nextCoroutine = null;
        AddN();
        if (dir != 0) Play();
    }

}
