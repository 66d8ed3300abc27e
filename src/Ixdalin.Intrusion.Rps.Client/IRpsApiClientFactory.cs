namespace Ixdalin.Intrusion.Rps.Client
{
    /// <summary>
    ///     Creates <see cref="IRpsApiClient"/>s.
    /// </summary>
    public interface IRpsApiClientFactory
    {
        /// <summary>
        ///     Creates a client of the RPS API.
        /// </summary>
        /// <param name="address">The RPS API base url.</param>
        /// <param name="authorityUrl">The OAuth token url.</param>
        /// <param name="userName">The RPS user.</param>
        /// <param name="password">The RPS password.</param>
        IRpsApiClient Create(string address, string authorityUrl, string userName, string password);
    }
}
