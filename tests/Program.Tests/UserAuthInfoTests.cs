/*
 * Stores only gToken under a scratch current-user registry key, then checks that
 * GetAuthInfoFromRegistry replaces gToken and leaves uToken at its starting value.
 */
using Global;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests
{
    public class UserAuthInfoTests
    {
        [Fact]
        public void TokensAreReadWhereStoredAndLeftAsTheyAreWhereMissing()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\CyneRex\UserAuthInfoTests"))
            {
                key.SetValue("gToken", "g-stored");
            }
            string gToken = "g-before", uToken = "u-before";

            UserAuthInfo.GetAuthInfoFromRegistry("UserAuthInfoTests", ref gToken, ref uToken);
            // Deleting the key before the asserts keeps a failed assertion from leaving it behind.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\CyneRex\UserAuthInfoTests");

            Assert.Equal("g-stored", gToken);
            Assert.Equal("u-before", uToken);
        }
    }
}
