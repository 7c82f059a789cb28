using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level won ("MENU-WIN"): the stars won, the finish text and voice, next and replay buttons;
/// onShown runs once the menu is shown.
/// </summary>
public class MenuGameWin : Menu {
    /// <summary>
    /// One object per star; the first stars-won of them are shown, the others hidden.
    /// </summary>
    public GameObject[] stars;
    public Text text;

    private Action onNext;
    private Action onReplay;
    private Action onShown;

    public void Set(RecordLevel level, int stars, Action onNext, Action onReplay, Action onShown) {
        this.onNext = onNext;
        this.onReplay = onReplay;
        this.onShown = onShown;
        for (int i = 0; i < this.stars.Length; i++) {
            this.stars[i].SetActive(i < stars);
        }
        text.text = level != null && level.txt_finish != null ? level.txt_finish.getString() : "";
        if (level != null && level.finish_url != null) AudioLoader.Get(gameObject, level.finish_url, PlayDictor);
    }

    protected override void OnSwitchOnComplete() {
        if (onShown != null) onShown();
    }

    public void OnNext() {
        onCloseAction = onNext;
        OnClose();
    }

    public void OnReplay() {
        onCloseAction = onReplay;
        OnClose();
    }
}
