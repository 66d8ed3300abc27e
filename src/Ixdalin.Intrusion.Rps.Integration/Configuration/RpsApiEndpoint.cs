using System;

namespace Ixdalin.Intrusion.Rps.Integration.Configuration
{
    /// <summary>
    ///     The Rps IIS API endpoint configuration.
    /// </summary>
    public class RpsApiEndpoint
    {
        /// <summary>
        ///     Creates an instance with default <see cref="Address"/> and <see cref="UserName"/> and empty <see cref="Password"/>. 
        /// </summary>
        public static readonly RpsApiEndpoint Default = new RpsApiEndpoint
        {
            Address = @"https://localhost:9000",
            UserName = @"admin",
            Password = string.Empty
        };

        /// <summary>
        ///     The parameterless constructor.
        /// </summary>
        public RpsApiEndpoint()
        {
        }

        /// <summary>
        ///     A parameterized constructor.
        /// </summary>
        /// <param name="url">The RPS API base url.</param>
        /// <param name="userName">The RPS admin user.</param>
        /// <param name="password">The RPS admin password.</param>
        /// <exception cref="ArgumentNullException">When any parameter is null or empty.</exception>
        public RpsApiEndpoint(string url, string userName, string password)
        {
            // The checks run in parameter order, so when several values are missing the exception
            // names the first of url, userName and password.
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException(nameof(userName));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(nameof(password));
            }

            // The three values are assigned only after every check has passed.
            Address = url;
            UserName = userName;
            Password = password;
        }

        /// <summary>
        ///     The OAuth token url (<see cref="Address"/>/rpsapi/token), or null without an <see cref="Address"/>.
        /// </summary>
        public string AuthorityUrl => Address == null ? null : $@"{Address.TrimEnd('/')}/rpsapi/token";

        /// <summary>
        ///     The RPS API base url.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        ///     The RPS admin user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        ///     The RPS admin password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        ///     Checks <see cref="Address"/>, <see cref="UserName"/> and <see cref="Password"/>. 
        /// </summary>
        /// <exception cref="ArgumentNullException">When any property is null or empty.</exception>
        public void Validate()
        {
            // Default and the parameterless constructor skip these checks, so call Validate before
            // use. Default itself fails here on Password, because that value is empty.
            if (string.IsNullOrEmpty(Address))
            {
                throw new ArgumentNullException(nameof(Address));
            }

            if (string.IsNullOrEmpty(UserName))
            {
                throw new ArgumentNullException(nameof(UserName));
            }

            // A password made only of whitespace passes this check.
            if (string.IsNullOrEmpty(Password))
            {
                throw new ArgumentNullException(nameof(Password));
            }
        }
    }
}
