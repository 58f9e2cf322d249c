// The planning scene's Placement part (see Planning.cs).
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildPlacement(GameObject manager, Transform canvas)
        {
        }
    }
}
