// Stand-in for the Standard Assets image effects Bloom and DepthOfFieldScatter (see README): camera components the game switches on and off; nothing is drawn.
using UnityEngine;

/// <summary>
/// Empty body; the Standard Assets effect renders in OnRenderImage.
/// </summary>
public class Bloom : MonoBehaviour
{
}

public class DepthOfFieldScatter : MonoBehaviour
{
}
