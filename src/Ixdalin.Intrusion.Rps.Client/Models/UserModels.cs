using System.Collections.Generic;

namespace Ixdalin.Intrusion.Rps.Client.Models
{
    /// <summary>
    ///     A user of a panel with its index.
    /// </summary>
    public class PanelUserModel
    {
        /// <summary>
        ///     The user index, 0 for the installer.
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        ///     The user.
        /// </summary>
        public RPSApiUser User { get; set; }
    }

    /// <summary>
    ///     A user of a panel.
    /// </summary>
    public class RPSApiUser : RPSApiUserBasic
    {
        /// <summary>
        ///     The user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        ///     The user's language.
        /// </summary>
        public int? Language { get; set; }

        /// <summary>
        ///     The authority level for each area, from area 1 on.
        /// </summary>
        public IList<int?> AreaLevels { get; set; }

        /// <summary>
        ///     The site code of the user's card.
        /// </summary>
        public int? SiteCode { get; set; }

        /// <summary>
        ///     The access code of the user's card.
        /// </summary>
        public int? AccessCode { get; set; }

        /// <summary>
        ///     The key fob, "0" for none.
        /// </summary>
        public string KeyFob { get; set; }

        /// <summary>
        ///     "Enabled" or "Disabled".
        /// </summary>
        public string RemoteAccess { get; set; }

        /// <summary>
        ///     The user group.
        /// </summary>
        public int? UserGroup { get; set; }
    }

    /// <summary>
    ///     A user of a panel, as far as a deletion needs it.
    /// </summary>
    public class PanelUserBasicModel
    {
        /// <summary>
        ///     The user index.
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        ///     The user.
        /// </summary>
        public RPSApiUserBasic User { get; set; }
    }

    /// <summary>
    ///     The passcode of a user.
    /// </summary>
    public class RPSApiUserBasic
    {
        /// <summary>
        ///     The user passcode.
        /// </summary>
        public string Passcode { get; set; }
    }

    /// <summary>
    ///     Updates or adds users.
    /// </summary>
    public class UpdateUserModel
    {
        /// <summary>
        ///     The users.
        /// </summary>
        public IList<PanelUserModel> PanelUserList { get; set; }

        /// <summary>
        ///     The task priority, e.g. NORMAL.
        /// </summary>
        public string Priority { get; set; }
    }

    /// <summary>
    ///     Deletes users.
    /// </summary>
    public class DeleteUserModel
    {
        /// <summary>
        ///     The users.
        /// </summary>
        public IList<PanelUserBasicModel> PanelUserList { get; set; }

        /// <summary>
        ///     The task priority, e.g. NORMAL.
        /// </summary>
        public string Priority { get; set; }
    }

    /// <summary>
    ///     Resets the users of a panel.
    /// </summary>
    public class DefaultUserModel
    {
        /// <summary>
        ///     The reset, e.g. DeleteAllKeepInstaller.
        /// </summary>
        public string ResetDefault { get; set; }

        /// <summary>
        ///     The task priority, e.g. NORMAL.
        /// </summary>
        public string Priority { get; set; }
    }
}
