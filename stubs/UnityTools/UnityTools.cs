// Stand-in for the UnityTools namespace: imported by the game, nothing in it is used. A namespace exists for other
// assemblies only through a type in it, hence the empty marker.
namespace UnityTools { static class Namespace { } }
