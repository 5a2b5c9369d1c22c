/*
 * Checks that the settings cipher round-trips text with non-ASCII letters and that an empty input
 * decrypts to empty.
 */
using PartyMix.Helper;
using Xunit;

namespace PartyMix.Tests;

public class CryptorTests
{
    [Fact]
    public void SettingsPasswordRoundTripsAndEmptyDefaultDecryptsToEmpty()
    {
        string cipher = Cryptor.Encrypt("party password ěšč");

        Assert.NotEqual("party password ěšč", cipher);
        Assert.Equal("party password ěšč", Cryptor.Decrypt(cipher));
        Assert.Equal(string.Empty, Cryptor.Decrypt(string.Empty));
    }
}
