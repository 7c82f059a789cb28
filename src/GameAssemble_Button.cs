/*
 * Serializable pair of a button object and its container's Animator.
 */
using UnityEngine;

[System.Serializable]
public class GameAssemble_Button
{   public GameObject button;
    public Animator container;
}
