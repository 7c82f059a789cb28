/// <summary>
/// The games list of the HUD (InterfaceGame.menuIndex).
/// </summary>
public class MenuIndex : Menu {
    public void Show() {
        SwitchOn();
    }

    public void Hide() {
        SwitchOff();
    }
}
