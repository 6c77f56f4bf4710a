// Stand-in for the Unity player's input devices (see README): the host presses buttons and keys, sets axes and the mouse.
namespace UnityEngine
{
	public static partial class EngineHost
	{
		public static void Press(string name) { Input.Press(name); }
		public static void Release(string name) { Input.Release(name); }
		public static void SetAxis(string name, float value) { Input.SetAxis(name, value); }
		public static void SetMousePosition(Vector3 p) { Input.mousePosition = p; }
	}
}
