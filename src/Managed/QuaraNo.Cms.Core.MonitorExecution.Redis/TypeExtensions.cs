/*
 * Maps a nullable value type to its underlying type.
 */
using System;

namespace QuaraNo.Cms
{
    /// <summary>Type extensions.</summary>
    public static class TypeExtensions
    {
        public static Type NormalizeFieldType(this Type type)
        {
            // GetUnderlyingType returns null for anything not Nullable<T>, so typeof(int?) gives
            // int and typeof(string) comes back unchanged.
            return Nullable.GetUnderlyingType(type) ?? type;
        }
    }
}
