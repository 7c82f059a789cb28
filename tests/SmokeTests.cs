using UnityEngine;
using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void LevelOpensThroughRoot()
    {
        Layout.Menus();
        Layout.Level<GamePlaceTo>("scene-3");
        ROOT.initROOT();
        ROOT.OpenGame("3");
        Assert.True(Layout.Until(() => Menu.HasOpenMenu()));
        Assert.Contains("scene-3", EngineHost.OpenedScenes);
    }
}
