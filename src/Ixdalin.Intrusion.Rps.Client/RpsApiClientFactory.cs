/*
 * Builds a new RpsApiClient on each call, so every client signs in and caches its own token
 * separately.
 */
namespace Ixdalin.Intrusion.Rps.Client
{
    /// <inheritdoc />
    public class RpsApiClientFactory : IRpsApiClientFactory
    {
        /// <inheritdoc />
        public IRpsApiClient Create(string address, string authorityUrl, string userName, string password)
        {
            return new RpsApiClient(address, authorityUrl, userName, password);
        }
    }
}
