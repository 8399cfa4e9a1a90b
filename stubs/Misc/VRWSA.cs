// Stand-in for Unity's UnityEngine.VR.WSA namespace (Windows holographic): two game scripts import it
// and use nothing from it.
namespace UnityEngine.VR.WSA
{
	internal static class WSANamespace
	{
	}
}
