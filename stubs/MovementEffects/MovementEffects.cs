// Stand-in for the MovementEffects namespace (More Effective Coroutines): imported by the game, nothing in it is used.
// A namespace exists for other assemblies only through a type in it, hence the empty marker.
namespace MovementEffects { static class Namespace { } }
