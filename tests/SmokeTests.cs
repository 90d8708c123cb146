using Xunit;

public class SmokeTests
{
    [Fact]
    public void BootReachesPlayScene()
    {
        Harness.Boot("--seed", "1");
        Assert.NotNull(GameController.instance);
        Assert.True(GameController.instance.menuUI.activeSelf);
    }
}
