namespace BRADAVEL.App.Helpers
{
    //ensure that the order of the enumeration is aligned with the number of shares on the dial
    public enum SupplyChainLevel
    {
        /// <summary>
        /// Values are 0 to 3 in declaration order. The names also equal
        /// TranslationKeys.PrimaryCode, SubnationalCode, LowestDistributionCode and
        /// ServicePointCode, so renaming one breaks that match.
        /// </summary>
        PR,
        SN,
        LD,
        SP

    }
}
