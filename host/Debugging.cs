// The scene objects and prefabs for the debug tools, the presentation helpers and the Particle Playground examples.
namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Debugging()
        {
        }
    }
}
