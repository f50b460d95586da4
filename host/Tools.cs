// The scene objects and prefabs for the tools (needle, scalpel, lupe, hand, patch, splinter, scratching, slap, obstacles, wax drops).
namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Tools()
        {
        }
    }
}
