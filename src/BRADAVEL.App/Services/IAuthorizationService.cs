/*
 * Declares a role check by user name that returns an HTTP response task.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BRADAVEL.App.Services
{
    public interface IAuthorizationService
    {
        /// <summary>
        /// Because reason is an out parameter, it must be assigned by the time the call returns,
        /// not when the task finishes.
        /// </summary>
        Task<HttpResponseMessage> CheckRole(string userName, out string reason);
    }
}
