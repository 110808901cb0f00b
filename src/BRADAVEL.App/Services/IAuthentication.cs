/*
 * Declares login and logout, plus an asynchronous fetch of a valid AuthenticationRequest that
 * takes an authenticate flag.
 */
using System.Threading.Tasks;

namespace BRADAVEL.App.Services
{
    public interface IAuthentication
    {
        Task<bool> Login();
        Task<AuthenticationRequest> GetValidAuthenticationAsync(bool authenticate);
        void Logout();
    }
}
