/*
 * Returns a type's full name, cutting generic names at the backtick, so List<int> gives
 * System.Collections.Generic.List.
 */
namespace Peldera.Infra
{
    public static class TypeExtensions
    {
        public static string GetFullName(this Type type)
        {
            Ensure.NotNull(nameof(type), type);

            if (type.IsGenericType)
            {
                return type.FullName?.Split("`")
                    .First();
            }

            return type.FullName;
        }
    }
}
