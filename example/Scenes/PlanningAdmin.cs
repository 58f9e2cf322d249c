// The planning scene's Admin part (see Planning.cs).
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildAdmin(GameObject manager, Transform canvas)
        {
        }
    }
}
