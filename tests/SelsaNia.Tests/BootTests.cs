using SelsaNia;
using Xunit;

namespace SelsaNia.Tests
{
    public class BootTests
    {
        [Fact]
        public void G1_BootEndsOnSplashScreen()
        {
            GameHost.Run(() =>
            {
                GameHost.Frames(10);
                Assert.True(Manager.Sprite.Sprites.ContainsKey("Ship"));
            });
        }
    }
}
