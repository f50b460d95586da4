// The scene objects and prefabs for the oven, the almanac, the overlays and the mixer.
namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Oven()
        {
        }
    }
}
