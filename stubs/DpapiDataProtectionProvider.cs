// Stand-in for Windows' DPAPI data protection in OWIN: Mono's System.Security has no
// DpapiDataProtector, so the OAuth server's tokens are protected with ProtectedData, which Mono
// keeps under the user's profile, and the purposes as entropy.
using System.Security.Cryptography;
using System.Text;
using Microsoft.Owin.Security.DataProtection;

namespace Stubs
{
    public class DpapiDataProtectionProvider : IDataProtectionProvider
    {
        public IDataProtector Create(params string[] purposes)
        {
            return new Protector(Encoding.UTF8.GetBytes(string.Join("\0", purposes)));
        }

        private class Protector : IDataProtector
        {
            private readonly byte[] _entropy;

            public Protector(byte[] entropy)
            {
                _entropy = entropy;
            }

            public byte[] Protect(byte[] userData)
            {
                return ProtectedData.Protect(userData, _entropy, DataProtectionScope.CurrentUser);
            }

            public byte[] Unprotect(byte[] protectedData)
            {
                return ProtectedData.Unprotect(protectedData, _entropy, DataProtectionScope.CurrentUser);
            }
        }
    }
}
