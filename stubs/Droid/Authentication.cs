// Stand-in for the Android head's sign-in (IAuthentication) and role check (IAuthorizationService): there
// is no identity provider here, so signing in signs in the user named by the BRADAVEL_USER environment
// variable ("assessor" when unset) with a fresh token for the session.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using BRADAVEL.App.Services;

namespace BRADAVEL.Droid
{
    public sealed class Authentication : IAuthentication
    {
        public const string UserVariable = "BRADAVEL_USER";

        AuthenticationRequest _current;

        public Task<bool> Login()
        {
            if (_current == null)
            {
                var user = Environment.GetEnvironmentVariable(UserVariable);
                _current = new AuthenticationRequest
                {
                    Username = string.IsNullOrWhiteSpace(user) ? "assessor" : user,
                    AccessToken = Guid.NewGuid().ToString("N")
                };
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// The signed-in user; with authenticate, signs in first when nobody is. Null when nobody is
        /// signed in and authenticate is false.
        /// </summary>
        public async Task<AuthenticationRequest> GetValidAuthenticationAsync(bool authenticate)
        {
            if (_current == null && authenticate)
            {
                await Login();
            }
            return _current;
        }

        public void Logout()
        {
            _current = null;
        }
    }

    public sealed class AuthorizationService : IAuthorizationService
    {
        /// <summary>
        /// Every signed-in user may use the app.
        /// </summary>
        public Task<HttpResponseMessage> CheckRole(string userName, out string reason)
        {
            reason = string.Empty;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
        }
    }
}
