/*
 * Converts between bytes and base64url text without padding: Encode trims '=' and swaps '+' and
 * '/' for '-' and '_', and Decode reverses the swap before decoding.
 */
using System.Text.Json;

namespace Nop.Plugin.Misc.BomInventory.Licensing;

internal static class LicenseBase64Url
{
    public static string Encode(byte[] bytes) => Convert.ToBase64String(bytes)
        .TrimEnd('=')
        .Replace('+', '-')
        .Replace('/', '_');

    public static byte[] Decode(string value)
    {
        var padded = value.Replace('-', '+').Replace('_', '/');
        // Restores padding from the length modulo 4; for example, 6 characters get "==" to reach
        // 8. A remainder of 1 is left alone, and FromBase64String then throws.
        padded = (padded.Length % 4) switch
        {
            2 => padded + "==",
            3 => padded + "=",
            _ => padded
        };

        return Convert.FromBase64String(padded);
    }
}
