namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Global variable names a question can carry in Question.GlobalVariable for the supply chain
    /// parameters and stock status calculations.
    /// </summary>
    public static class QuestionGlobalVariable
    {
        public const string RefrigeratedStorageCapacity = nameof(RefrigeratedStorageCapacity);
        public const string AmbientStorageCapacity = nameof(AmbientStorageCapacity);
        public const string UsesVaccineCarriers = nameof(UsesVaccineCarriers);
        public const string VaccineCarrierCapacity = nameof(VaccineCarrierCapacity);
        public const string UsesColdChainEquipment = nameof(UsesColdChainEquipment);
        public const string ColdChainEquipmentCapacity = nameof(ColdChainEquipmentCapacity);
        public const string VaccinesDosesPerYear = nameof(VaccinesDosesPerYear);
        public const string StockStatusE = nameof(StockStatusE);
        public const string StockStatusF = nameof(StockStatusF);
        public const string StockStatusJ = nameof(StockStatusJ);
    }
}
