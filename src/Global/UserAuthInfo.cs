using Microsoft.Win32;

namespace Global
{
    public static class UserAuthInfo
    {
        /// <summary>
        /// Reads the tokens kept for <paramref name="name"/> in the current user's registry.
        /// Where the key or a value is missing, the token is left as it is.
        /// </summary>
        public static void GetAuthInfoFromRegistry(string name, ref string gToken, ref string uToken)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\CyneRex\" + name))
            {
                if (key == null)
                {
                    return;
                }
                gToken = key.GetValue("gToken") as string ?? gToken;
                uToken = key.GetValue("uToken") as string ?? uToken;
            }
        }
    }
}
