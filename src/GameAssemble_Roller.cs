/*
 * Serializable roll settings: objects to roll, range, repeat count, target place and rate.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameAssemble_Roller
{   public List<GameObject> rolls;
    public Vector2 rollRange;
    public int rollTimes=3;
    public GameObject place;
    public float rollRate=0.1f;
}
