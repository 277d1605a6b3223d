using Xunit;

public class StartTests
{
    [Fact]
    public void MainWithoutPlanIdReturnsOne()
    {
        Assert.Equal(1, Program.Main(new string[0]));
    }
}
