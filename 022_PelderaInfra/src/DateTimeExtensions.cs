/*
 * Converts between DateTime and Unix seconds or milliseconds; conversions from Unix time return
 * UTC values.
 */
namespace Peldera.Infra;

public static class DateTimeExtensions
{
    public static readonly DateTime UnixMinTime = new(1970, 1, 1);

    /// <summary>
    /// Fractional seconds are truncated toward zero, so a time 90.9 seconds past UnixMinTime gives
    /// 90.
    /// </summary>
    public static long ToUnixTime(this DateTime value) => (long) (value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value).Subtract(UnixMinTime).TotalSeconds;

    public static DateTime FromUnixTimeSeconds(this long unixTime) =>
        DateTimeOffset.FromUnixTimeSeconds(unixTime).UtcDateTime;

    public static DateTime FromUnixTimeMilliseconds(this long unixTime) =>
        DateTimeOffset.FromUnixTimeMilliseconds(unixTime).UtcDateTime;
}
