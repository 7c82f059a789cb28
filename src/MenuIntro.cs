/// <summary>
/// The older name of the level's task menu ("MENU-INTRO"): the same contract as MenuGameTask.
/// </summary>
public class MenuIntro : MenuGameTask {
}
