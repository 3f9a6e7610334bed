namespace Core.Economy
{
    /// <summary>
    /// Identyfikatory 09 upgradeów.
    ///
    /// / Identificadores dos 09 upgrades.
    /// </summary>
    public enum UpgradeId
    {
        /// <summary>
        /// Values follow declaration order from zero.
        /// </summary>
        Hearth,
        Woodcutter,
        Sword,
        Shield,
        Reserve,
        Rest,
        Lantern,
        Key,
        Belt
    }
}
