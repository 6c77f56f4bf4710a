// Stand-in for Unity's LayerMask (see README): a bit mask of layers, interchangeable with int.
namespace UnityEngine
{
	public struct LayerMask
	{
		public int value;

		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int i) { return new LayerMask { value = i }; }
	}
}
