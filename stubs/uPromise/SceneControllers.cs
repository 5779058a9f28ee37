// Stand-in for the scene controllers of the uPromise library's test suite, which its test helpers
// (src/uPromise/Test/UnitTestUtilities.cs) hand out by scene name: the controller type of each of
// the two test scenes, nothing more.
namespace uPromise.Test
{
    public interface ISceneController
    {
    }

    public class SceneAController : ISceneController
    {
    }

    public class SceneBController : ISceneController
    {
    }
}
