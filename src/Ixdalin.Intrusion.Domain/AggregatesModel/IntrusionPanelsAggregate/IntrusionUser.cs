using System.Collections.Generic;

namespace Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate
{
    /// <summary>
    ///     A user of an intrusion panel.
    /// </summary>
    public class IntrusionUser : IntrusionEntity
    {
        /// <summary>
        ///     The user's language, as the panel numbers it.
        /// </summary>
        public enum LanguageCode
        {
            /// <summary>
            ///     The panel's default language.
            /// </summary>
            Default = 0,

            /// <summary>
            ///     The panel's first language.
            /// </summary>
            FirstLanguage = 1,

            /// <summary>
            ///     The panel's second language.
            /// </summary>
            SecondLanguage = 2
        }

        /// <summary>
        ///     Creates a user.
        /// </summary>
        /// <param name="id">The user index within the panel.</param>
        /// <param name="name">The user name.</param>
        /// <param name="passcode">The user passcode.</param>
        public IntrusionUser(int id, string name, string passcode)
        {
            Id = id;
            Name = name;
            Passcode = passcode;
        }

        /// <summary>
        ///     The user passcode.
        /// </summary>
        public string Passcode { get; }

        /// <summary>
        ///     The user's language.
        /// </summary>
        public LanguageCode Language { get; set; }

        /// <summary>
        ///     Whether the user may access the panel remotely.
        /// </summary>
        public bool RemoteAccess { get; set; }

        /// <summary>
        ///     The site code of the user's card.
        /// </summary>
        public int SiteCode { get; set; }

        /// <summary>
        ///     The access code of the user's card.
        /// </summary>
        public int AccessCode { get; set; }

        /// <summary>
        ///     The user's key fob, or null without one.
        /// </summary>
        public string KeyFob { get; set; }

        /// <summary>
        ///     The user's authority level per area number.
        /// </summary>
        public IDictionary<int, int> AreaLevels { get; set; } = new Dictionary<int, int>();

        /// <summary>
        ///     The user's group.
        /// </summary>
        public int UserGroup { get; set; }
    }
}
