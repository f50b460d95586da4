// The scene objects and prefabs for health and death, the end of an act, story events, the end and the epilogue.
namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Story()
        {
        }
    }
}
