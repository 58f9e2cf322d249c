// The planning scene's Cad part (see Planning.cs).
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildCad(GameObject manager, Transform canvas)
        {
        }
    }
}
