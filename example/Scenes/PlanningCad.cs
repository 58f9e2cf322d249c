// The planning scene's Cad part (see Planning.cs): ShaderEffects works on the first layer's plane.
using UnityEngine;

namespace Example
{
    public static partial class Scenes
    {
        static void BuildCad(GameObject manager, Transform canvas)
        {
            manager.GetComponent<ShaderEffects>().planeDXF = manager.GetComponent<LayerManager>().layers[0].layerPlane;
        }
    }
}
