using System;

namespace SelreRia.Models
{
    /// <summary>
    /// The tokens that a login or a token refresh gives the program.
    /// </summary>
    public class AuthToken
    {
        /// <summary>
        /// The access token the program calls the server with.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// The token that gets a new access token when this one expires.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// When the access token expires.
        /// </summary>
        public DateTime Expiry { get; set; }
    }
}
