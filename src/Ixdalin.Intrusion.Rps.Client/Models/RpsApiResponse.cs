namespace Ixdalin.Intrusion.Rps.Client.Models
{
    /// <summary>
    ///     The envelope of every RPS API answer.
    /// </summary>
    /// <typeparam name="T">The type of the returned object.</typeparam>
    public class RpsApiResponse<T>
    {
        /// <summary>
        ///     "SUCCESS" or an error code.
        /// </summary>
        public string ReturnCode { get; set; }

        /// <summary>
        ///     The message that goes with the return code.
        /// </summary>
        public string ReturnMessage { get; set; }

        /// <summary>
        ///     The returned object.
        /// </summary>
        public T ReturnObject { get; set; }
    }
}
