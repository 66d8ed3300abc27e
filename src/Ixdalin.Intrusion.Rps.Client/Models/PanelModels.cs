namespace Ixdalin.Intrusion.Rps.Client.Models
{
    /// <summary>
    ///     A panel held by RPS.
    /// </summary>
    public class PanelDTO
    {
        /// <summary>
        ///     The panel id.
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        ///     The panel name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     The panel type, e.g. B5512.
        /// </summary>
        public string PanelType { get; set; }

        /// <summary>
        ///     Whether the panel supports remote users.
        /// </summary>
        public bool? IsRemoteUserSupported { get; set; }
    }

    /// <summary>
    ///     The card type of a panel.
    /// </summary>
    public class CardTypeModel
    {
        /// <summary>
        ///     The card type.
        /// </summary>
        public string CardType { get; set; }
    }

    /// <summary>
    ///     An area of a panel.
    /// </summary>
    public class AreaModel
    {
        /// <summary>
        ///     The area number.
        /// </summary>
        public int? AreaNum { get; set; }

        /// <summary>
        ///     The area name.
        /// </summary>
        public string AreaNameText { get; set; }

        /// <summary>
        ///     Whether the area is on.
        /// </summary>
        public bool? AreaOn { get; set; }
    }

    /// <summary>
    ///     A point profile of a panel.
    /// </summary>
    public class PointProfileModel
    {
        /// <summary>
        ///     The profile index.
        /// </summary>
        public int? ProfileIndex { get; set; }

        /// <summary>
        ///     The point type.
        /// </summary>
        public string PointType { get; set; }

        /// <summary>
        ///     Whether points of this profile may be bypassed.
        /// </summary>
        public bool? Bypassable { get; set; }
    }

    /// <summary>
    ///     A point of a panel.
    /// </summary>
    public class PointModel
    {
        /// <summary>
        ///     The point number.
        /// </summary>
        public int? PointNumber { get; set; }

        /// <summary>
        ///     The point name.
        /// </summary>
        public string PointText { get; set; }

        /// <summary>
        ///     The index of the point's profile, 0 for an unused point.
        /// </summary>
        public int? ProfileIndex { get; set; }

        /// <summary>
        ///     The number of the point's area.
        /// </summary>
        public int? AreaNumber { get; set; }
    }

    /// <summary>
    ///     An authority level of a panel.
    /// </summary>
    public class AuthorityLevelModel
    {
        /// <summary>
        ///     The level number.
        /// </summary>
        public int? LevelNum { get; set; }

        /// <summary>
        ///     The level name.
        /// </summary>
        public string LevelName { get; set; }
    }

    /// <summary>
    ///     A user group of a panel.
    /// </summary>
    public class UserGroupModel
    {
        /// <summary>
        ///     The group number.
        /// </summary>
        public int? UserGroupNum { get; set; }

        /// <summary>
        ///     The group name.
        /// </summary>
        public string UserGroupName { get; set; }
    }

    /// <summary>
    ///     The languages of a panel.
    /// </summary>
    public class LanguageSettingModel
    {
        /// <summary>
        ///     The first language.
        /// </summary>
        public string FirstLanguage { get; set; }

        /// <summary>
        ///     The second language.
        /// </summary>
        public string SecondLanguage { get; set; }
    }
}
