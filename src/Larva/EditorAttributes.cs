using System;

namespace Larva
{
    // Editor hints on serialized fields: the inspector offers scene names, layer names, layer masks
    // and context class names for them. They change nothing at run time.

    [AttributeUsage(AttributeTargets.Field)]
    public class SceneAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LayerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class LayerMaskAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ClassAttribute : Attribute
    {
        public ClassAttribute(Type baseType)
        {
        }
    }
}
