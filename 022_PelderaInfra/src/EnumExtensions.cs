/*
 * Gets enum values by number, by name or all at once, and reads the value of an EnumMember
 * attribute, throwing ArgumentException when a lookup fails.
 */
using System.Runtime.Serialization;

namespace Peldera.Infra;

public static class EnumExtensions
{
    public static IReadOnlyCollection<TEnum> GetAll<TEnum>()
    {
        if (!typeof(TEnum).IsEnum)
        {
            throw new ArgumentException($"Type is not an Enum [{nameof(TEnum)}={typeof(TEnum)}]");
        }

        return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToList();
    }

    public static TEnum GetEnumByValue<TEnum>(int value) where TEnum : struct
    {
        // Only named values pass, so an unnamed flags combination is rejected; Enum.IsDefined
        // itself throws when the enum's underlying type is not int.
        if (!Enum.IsDefined(typeof(TEnum), value))
        {
            throw new ArgumentException($"Value is not defined in target [{nameof(TEnum)}={typeof(TEnum)}],  [{nameof(value)}={value}]");
        }

        return (TEnum) Enum.ToObject(typeof(TEnum), value);
    }

    public static TEnum GetEnumByName<TEnum>(string name) where TEnum : struct
    {
        // Matching is case-sensitive, and numeric text such as "7" parses even when 7 has no name.
        if (!Enum.TryParse(name, out TEnum enumValue))
        {
            throw new ArgumentException($"Value is not defined in target [{nameof(TEnum)}={typeof(TEnum)}],  [{nameof(enumValue)}={enumValue}]");
        }

        return enumValue;
    }

    public static string GetEnumMemberAttributeValue(this Enum enumValue) =>
        enumValue.GetType().GetMember(enumValue.ToString())
            .FirstOrThrow(new ArgumentException($"Member info not found for enum: {enumValue.GetType()}")).GetCustomAttributes(false)
            .OfType<EnumMemberAttribute>().FirstOrThrow(new ArgumentException($"Enum member attribute not found for enum: {enumValue.GetType()}")).Value;
}
