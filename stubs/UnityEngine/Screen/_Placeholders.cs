// Placeholders for Unity's graphics types (Unity engine) that the UI stand-ins name as field and property types.
// Delete this file when the graphics stand-in (stubs/UnityEngine/Graphics/) lands.
namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Sprite : Object { }
    public class Material : Object { }
}
