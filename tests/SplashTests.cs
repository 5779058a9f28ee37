/*
 * Checks the splash timing with no server. At 3.5 s the second image is on screen and no scene
 * load has been asked. By 4.5 s exactly one load of Main has been asked and Main is active. Five
 * more seconds add no second request.
 */
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class SplashTests
    {
        [Fact]
        public void Splash_ShowsEachImageForItsTime_ThenLoadsMainOnce()
        {
            using (AppHarness app = new AppHarness(withServer: false))
            {
                Assert.Equal("Splash", SceneManager.GetActiveScene().name);
                app.Run(3.5f);
                Assert.Empty(SceneManager.LoadRequests);
                Assert.Contains("splash_2", app.Screen());

                app.Run(1f);
                Assert.Equal(new[] { "Main" }, SceneManager.LoadRequests);
                Assert.Equal("Main", SceneManager.GetActiveScene().name);

                app.Run(5f);
                Assert.Single(SceneManager.LoadRequests);
            }
        }
    }
}
