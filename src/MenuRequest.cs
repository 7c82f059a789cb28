using UnityEngine;

/// <summary>
/// A menu queued by Game.RequestMenu: the menu or its name, its parent and offset.
/// </summary>
public class MenuRequest {
    public Menu menu;
    public string menu_name;
    public Transform parent;
    public Vector3 dv;
}
