// The Tracking scene.
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildTracking()
        {
        }
    }
}
