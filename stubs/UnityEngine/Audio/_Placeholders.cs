// Placeholders for types another stand-in writes (deleted at merge).
namespace UnityEngine
{
    public class Texture : Object { }
    public class RenderTexture : Texture { }
}
