// Stand-in for Unity's inspector attributes (see README): markers the game puts on fields; they do nothing here.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}
}
