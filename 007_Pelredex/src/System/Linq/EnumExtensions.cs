/*
 * Reflection helpers over an enum type that list its member names or values and step from one
 * member to the next, wrapping around.
 */
using System.Collections.Generic;
using System.Linq;

namespace System.Linq
{
    public static class EnumExtensions
    {
        public static IEnumerable<string> GetNames<TEnum>()
        {
            // An enum's members are its public static fields, so the instance field that stores
            // the value is left out.
            var info = typeof(TEnum).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            return info.Select(fi => fi.Name);
        }

        public static IEnumerable<TEnum> GetItems<TEnum>()
        {
            return typeof(TEnum)
                .GetFields()
                .Where(field => field.IsLiteral)
                .Select(field => new { field, value = field.GetValue(typeof(TEnum)) })
                .Select(a => (TEnum)a.value);
        }

        public static TEnum GetNextEnumItem<TEnum>(TEnum item)
        {
            var names = GetNames<TEnum>().ToList();
            var count = names.Count;
            var nameOfItem = Enum.GetName(typeof(TEnum), item);
            var index = names.IndexOf(nameOfItem);
            // Wraps past the last position to 0, and the position itself becomes the returned
            // value: with three members, position 2 gives 0.
            var nextIndex = (index + 1) % count;
            return (TEnum)Enum.ToObject(typeof(TEnum), nextIndex);
        }
    }
}
