namespace BRADAVEL.App.Services
{
    /// <summary>
    /// The signed-in user's name and the token sent with each Web API call.
    /// </summary>
    public class AuthenticationRequest
    {
        public string Username { get; set; }

        public string AccessToken { get; set; }
    }
}
