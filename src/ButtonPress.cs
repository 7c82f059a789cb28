using UnityEngine.UI;

/// <summary>
/// An answer button of the parental gate: a Button whose label is its child Text.
/// </summary>
public class ButtonPress : Button {
}
