using System;

namespace DragonPop
{
    /// <summary>
    /// Editor hint on a string field: the inspector offers the names of the data assets of this
    /// type. It changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DataAttribute : Attribute
    {
        public DataAttribute(Type dataType)
        {
        }
    }
}
