using System.Collections.Generic;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     Provides the capabilities of the supported panel types.
    /// </summary>
    public interface IPanelCapabilitiesProvider
    {
        /// <summary>
        ///     Gets the capabilities of all supported panel types.
        /// </summary>
        IReadOnlyList<PanelCapabilities> GetAll();

        /// <summary>
        ///     Gets the capabilities of a panel type.
        /// </summary>
        /// <param name="typeName">The panel type, e.g. B5512.</param>
        /// <exception cref="System.ArgumentException">On an unknown panel type.</exception>
        PanelCapabilities GetPanelCapabilities(string typeName);
    }
}
