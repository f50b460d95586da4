// The scene objects and prefabs for the challenge symptoms (instrument, ghosts, poison, cure effects, edible and IK challenges, bird letter).
namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Challenges()
        {
        }
    }
}
