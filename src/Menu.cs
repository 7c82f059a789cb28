using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the menus. A menu object is named after its menu ("MENU-TASK", "MENU-WIN",
/// "MENU-PARENT", ...): OpenMenu and GetMenu find it by that name among the menus that exist,
/// else make it from the prefab of that name in Resources.
/// </summary>
public class Menu : MonoBehaviour {
    private static List<Menu> menues = new List<Menu>();

    /// <summary>
    /// Runs once after the next OnClose, then is cleared.
    /// </summary>
    public Action onCloseAction;
    /// <summary>
    /// Seconds from SwitchOn until the menu counts as shown and OnSwitchOnComplete runs.
    /// </summary>
    public float showTime = 0.5f;

    private IEnumerator ieSwitchOn;

    void Awake() {
        Register(this);
    }

    void OnDestroy() {
        menues.Remove(this);
    }

    private static void Register(Menu menu) {
        if (!menues.Contains(menu)) menues.Add(menu);
    }

    /// <summary>
    /// The menu of that name that exists, switched on or not; destroyed menus are dropped first.
    /// </summary>
    private static Menu Find(string name) {
        menues.RemoveAll(m => m == null);
        foreach (Menu menu in menues) {
            if (menu.gameObject.name == name) return menu;
        }
        return null;
    }

    /// <summary>
    /// Makes the menu from the prefab of that name under parent, switched off.
    /// </summary>
    private static Menu Create(string name, Transform parent) {
        GameObject proto = Resources.Load(name) as GameObject;
        if (proto == null) {
            Debug.LogError("Menu: no prefab " + name);
            return null;
        }
        GameObject obj = Instantiate(proto);
        obj.name = name;
        if (parent != null) obj.transform.SetParent(parent, false);
        obj.SetActive(false);
        Menu menu = obj.GetComponent<Menu>();
        if (menu != null) Register(menu);
        return menu;
    }

    /// <summary>
    /// Finds or makes the menu of that name (made under ROOT), switches it on and gives its object.
    /// </summary>
    public static GameObject OpenMenu(string name) {
        Menu menu = Find(name);
        if (menu == null) menu = Create(name, ROOT.Root != null ? ROOT.Root.transform : null);
        if (menu == null) return null;
        menu.SwitchOn();
        return menu.gameObject;
    }

    /// <summary>
    /// Finds or makes the menu of that name (made under parent) without switching it on.
    /// </summary>
    public static GameObject GetMenu(string name, Transform parent) {
        Menu menu = Find(name);
        if (menu == null) menu = Create(name, parent);
        return menu != null ? menu.gameObject : null;
    }

    public static List<Menu> GetActiveMenues() {
        menues.RemoveAll(m => m == null);
        return menues.FindAll(m => m.IsActive());
    }

    public static bool HasOpenMenu() {
        return GetActiveMenues().Count > 0;
    }

    /// <summary>
    /// Switched on and on screen (not under a hidden parent).
    /// </summary>
    public bool IsActive() {
        return gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Activates the menu, runs OnSwitchOn, plays "show" on its Animator when it has one, and runs
    /// OnSwitchOnComplete showTime seconds later (at least one frame later, so a Set called right
    /// after OpenMenu comes first).
    /// </summary>
    public void SwitchOn() {
        Register(this);
        gameObject.SetActive(true);
        OnSwitchOn();
        Animator animator = GetComponent<Animator>();
        if (animator != null) animator.SetTrigger("show");
        if (ieSwitchOn != null) StopCoroutine(ieSwitchOn);
        ieSwitchOn = null;
        if (gameObject.activeInHierarchy) {
            ieSwitchOn = IESwitchOn(showTime);
            StartCoroutine(ieSwitchOn);
        }
    }

    IEnumerator IESwitchOn(float delay) {
        yield return new WaitForSeconds(delay);
        ieSwitchOn = null;
        OnSwitchOnComplete();
    }

    /// <summary>
    /// Plays "hide" on its Animator when it has one and deactivates the menu.
    /// </summary>
    public void SwitchOff() {
        if (ieSwitchOn != null) StopCoroutine(ieSwitchOn);
        ieSwitchOn = null;
        Animator animator = GetComponent<Animator>();
        if (animator != null) animator.SetTrigger("hide");
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches the menu off, then runs onCloseAction once.
    /// </summary>
    public void OnClose() {
        Action action = onCloseAction;
        onCloseAction = null;
        SwitchOff();
        if (action != null) action();
    }

    /// <summary>
    /// Plays a loaded voice clip on this menu; a failed load (null) plays nothing.
    /// </summary>
    public void PlayDictor(AudioClip clip) {
        if (clip != null) ObjBase.PlayAudio(gameObject, clip);
    }

    protected virtual void OnSwitchOn() {
    }

    protected virtual void OnSwitchOnComplete() {
    }
}
