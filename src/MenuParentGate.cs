/*
 * Shows a parent gate as a division question with answer buttons and reports whether it was
 * solved. Show stores the success callback and puts the failure callback into the inherited close
 * action. It then sets the message for the mode and calls SwitchOn. The switch-on hooks reset the
 * result animation, draw a question and load a narration clip from a localized address. A right
 * answer swaps the close action to the success callback and closes after resultDelay, while a
 * wrong answer plays feedback and redraws after half a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuParentGate : Menu  {
    public enum Mode {
        Ads,
        Purchase,
    }
    public List<ButtonPress> buttons;
    public Text textQuestion;
    public Text textMessage;
    public Animator animeResult;
    public AudioClipLocalized onCorrectAudio;
    public AudioClipLocalized onWrongAudio;

    public float resultDelay = 2f;
    private Action onCorrect;

    /// <summary>
    /// Correct answer of the current question; -1 until Redraw has run.
    /// </summary>
    private int result = -1;
    /// <summary>
    /// Pending result coroutine, kept so OnDisable and OnDestroy can stop it before it calls
    /// OnClose on a menu that is no longer shown.
    /// </summary>
    private IEnumerator ieResult;

    public void Show(Action onCorrect, Action onWrong, Mode mode) {
        Debug.Log("show " + name);
        this.onCorrect = onCorrect;
        this.onCloseAction = onWrong;
        if (textMessage != null) {
            string code = (mode == Mode.Ads) ? "txt_parent_ads" : "txt_parent_purchase";
            textMessage.text = RecordLocalization.getStringLoc(code).getString();
        }
        SwitchOn();
    }

    protected override void OnSwitchOnComplete() {
        string url = RecordLocalization.getStringLoc("dictor-url-parent-gate").getString();
        Debug.Log(name + " | SwitchOnComplete | " + url);
        AudioLoader.Get(gameObject, url, PlayDictor);
    }

    void OnDestroy() {
        if (ieResult != null) StopCoroutine(ieResult);
        ieResult = null;
    }

    void OnDisable() {
        if (ieResult != null) StopCoroutine(ieResult);
        ieResult = null;
    }

    protected override void OnSwitchOn() {
        animeResult.SetTrigger("idle");
        Redraw();
    }

    IEnumerator IERedraw(float delay) {
        yield return new WaitForSeconds(delay);
        Redraw();
    }

    void Redraw() {
        // The answer is drawn after 1 is excluded, and it is passed to Exclude before the divisor
        // is drawn.
        var randomizer = new Randomizer(1, 10);
        randomizer.Exclude(1);

        result = randomizer.GetRandom();
        randomizer.Exclude(result);

        var one = randomizer.GetRandom();

        // The dividend is built from the answer, so the division is exact: answer 3 and divisor 7
        // show "21 : 7 = ".
        var question = result * one;

        textQuestion.text = question + " : " + one + " = ";

        // A second Randomizer over the button count picks which button each pass labels, so the
        // answer's position can change per question.
        var rndButton = new Randomizer(buttons.Count);

        for (int i = 0; i < buttons.Count; i++) {
            var rnd = rndButton.GetRandom();
            var rndValue = randomizer.GetRandom();
            // The first pass replaces its draw with the answer, and later passes keep their draw
            // and exclude it before the next pass.
            if (i == 0) {
                rndValue = result;
            } else {
                randomizer.Exclude(rndValue);
            }
            int value = rndValue;
            // Redraw runs again after each wrong answer, so old listeners are removed first;
            // otherwise one click would call OnResult once for every earlier value.
            buttons[rnd].onClick.RemoveAllListeners();
            buttons[rnd].onClick.AddListener(() => { OnResult(value); });
            buttons[rnd].GetComponentInChildren<Text>().text = value.ToString();
        }
    }

    public void OnResult(int res) {
        Debug.Log(res + " vs " + result);
        if (res == result) OnCorrect();
        else OnWrong();
    }

    IEnumerator IEResult(float delay, Action action) {
        yield return new WaitForSeconds(delay);
        ieResult = null;
        if (action != null) action();
    }

    void OnCorrect() {
        ObjBase.PlayAudio(gameObject, onCorrectAudio.audioClip);
        animeResult.SetTrigger("correct");
        // From here the close action is the success callback, so the failure callback set in Show
        // no longer runs.
        onCloseAction = onCorrect;
        ieResult = IEResult(resultDelay, OnClose);
        StartCoroutine(ieResult);
    }

    void OnWrong() {
        ObjBase.PlayAudio(gameObject, onWrongAudio.audioClip);
        animeResult.SetTrigger("wrong");
        // With no action, this coroutine only clears ieResult after resultDelay, and the gate
        // stays open for another try.
        ieResult = IEResult(resultDelay, null);

        StartCoroutine(IERedraw(0.5f));
        StartCoroutine(ieResult);
    }
}
