/*
 * Checks that LicenseVerifier.Verify returns null, meaning no licence, for an empty key, text
 * without the key format, a key whose parts are not valid base64url, and a well-formed payload
 * paired with a signature not made for it.
 */
using System.Text;
using Nop.Plugin.Misc.BomInventory.Licensing;

namespace Nop.Plugin.Misc.BomInventory.Tests;

public class LicenseVerifierTests
{
    [Theory]
    [InlineData("")]
    [InlineData("not-a-licence-key")]
    [InlineData("LSIG1.%%%.***")]
    public void Verify_GivesNoLicence_ForBlankOrGarbledKey(string key)
    {
        Assert.Null(LicenseVerifier.Verify(key));
    }

    [Fact]
    public void Verify_GivesNoLicence_WhenSignatureDoesNotMatchPayload()
    {
        var payload = LicenseBase64Url.Encode(Encoding.UTF8.GetBytes(
            """{"product":"Misc.BomInventory","type":"Perpetual","domains":["localhost"],"maxDomains":1}"""));
        var signature = LicenseBase64Url.Encode(new byte[64]);

        Assert.Null(LicenseVerifier.Verify($"LSIG1.{payload}.{signature}"));
    }
}
