// Stand-in for the UI Procedural Image modifier FreeModifier (global namespace, as the package's modifiers
// are): the four corner radii as a Vector4. Nothing is drawn here.
using UnityEngine;

public class FreeModifier : MonoBehaviour
{
    [SerializeField] Vector4 radius;

    public Vector4 Radius { get => radius; set => radius = value; }
}
