// The planning scene's Projects part (see Planning.cs).
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildProjects(GameObject manager, Transform canvas)
        {
        }
    }
}
