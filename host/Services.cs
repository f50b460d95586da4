// The scene objects and prefabs for the options, pause, cheats, bug report, analytics, Steam and links.
namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Services()
        {
        }
    }
}
