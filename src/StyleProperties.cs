/*
 * Concrete style property types, one per supported value type. Each holds a serialized value and
 * starts with a default ID that can be renamed in the inspector.
 */
using System;
using JalroLix.Core.Unity;
using JalroLix.Style;
using TMPro;
using UnityEngine;

[Serializable]
public class FloatProperty : StyleProperty<float>
{
    [SerializeField] float value;
    public override float Value => value;

    public FloatProperty() : base() => ID = new PropertyID("new-float");
}
[Serializable]
public class Vector2Property : StyleProperty<Vector2>
{
    [SerializeField] Vector2 value;
    public override Vector2 Value => value;
    
    /// <summary>
    /// The three vector types share this default ID. Because lookups match on type first, two
    /// properties named alike but of different vector types do not shadow each other.
    /// </summary>
    public Vector2Property() : base() => ID = new PropertyID("new-vector");
}
[Serializable]
public class Vector3Property : StyleProperty<Vector3>
{
    [SerializeField] Vector3 value;
    public override Vector3 Value => value;

    public Vector3Property() : base() => ID = new PropertyID("new-vector");
}
[Serializable]
public class Vector4Property : StyleProperty<Vector4>
{
    [SerializeField] Vector4 value;
    public override Vector4 Value => value;

    public Vector4Property() : base() => ID = new PropertyID("new-vector");
}
[Serializable]
public class ColorProperty : StyleProperty<Color>
{
    [SerializeField] Color value;
    public override Color Value => value;
    
    public ColorProperty() : base() => ID = new PropertyID("new-color");
}
[Serializable]
public class SpriteProperty : StyleProperty<Sprite>
{
    /// <summary>
    /// An unassigned sprite or font still counts as present: HasValue returns true, and bindings
    /// receive null.
    /// </summary>
    [SerializeField] Sprite value;
    public override Sprite Value => value;

    public SpriteProperty() : base() => ID = new PropertyID("new-sprite");
}
[Serializable]
public class FontProperty : StyleProperty<TMP_FontAsset>
{
    [SerializeField] TMP_FontAsset value;
    public override TMP_FontAsset Value => value;
    
    public FontProperty() : base() => ID = new PropertyID("new-font");
}
