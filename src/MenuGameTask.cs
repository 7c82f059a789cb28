using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level's task, shown before it starts ("MENU-TASK"): its intro text and voice; accept and
/// decline each close the menu and run their action.
/// </summary>
public class MenuGameTask : Menu {
    public Text text;

    private Action onAccept;
    private Action onDecline;

    public void Set(RecordLevel level, Action onAccept, Action onDecline) {
        this.onAccept = onAccept;
        this.onDecline = onDecline;
        text.text = level.txt_intro != null ? level.txt_intro.getString() : "";
        if (level.intro_url != null) AudioLoader.Get(gameObject, level.intro_url, PlayDictor);
    }

    public void OnAccept() {
        onCloseAction = onAccept;
        OnClose();
    }

    public void OnDecline() {
        onCloseAction = onDecline;
        OnClose();
    }
}
