/*
 * Authenticates clients at the OAuth token endpoint against one stored password hash and issues
 * client-credentials tickets. ValidateClientAuthentication checks the Basic credentials' password
 * with Hashing.ValidatePassword. GrantClientCredentials then issues a ticket whose identity
 * carries an empty name claim.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;
using HyperV_Agent;
using HyperV_Installer_Setup_Project;


namespace HyperVAgent.App_Start
{
    public class ApplicationOAuthProvider : OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// Read once per provider instance from the "Password" setting, so a changed setting needs
        /// a new instance.
        /// </summary>
        private readonly string hashedPass = AppProperties.Get("Password");

        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            context.TryGetBasicCredentials(out var userName, out var pass);
            // Only the password is compared, and the user name becomes the client id. On a
            // mismatch the context stays unvalidated, so the token request fails.
            if (Hashing.ValidatePassword(pass, hashedPass))
            {
                context.Validated(userName);
            }

            return base.ValidateClientAuthentication(context);
        }

        public override Task GrantClientCredentials(OAuthGrantClientCredentialsContext context)
        {
            var claimsIdentity = new ClaimsIdentity(context.Options.AuthenticationType);
            claimsIdentity.AddClaim(new Claim("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", ""));
            var ticket = new AuthenticationTicket(claimsIdentity, new AuthenticationProperties());
            context.Validated(ticket);
            return base.GrantClientCredentials(context);
        }
    }
}
