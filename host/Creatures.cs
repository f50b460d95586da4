// The scene objects and prefabs for the creature symptoms (leeches, mosquitoes, spider, eel, gambler eyes, ghost head, click-spam).
namespace Wunderdoktor.Host
{
    public static partial class Scene
    {
        static void Creatures()
        {
        }
    }
}
