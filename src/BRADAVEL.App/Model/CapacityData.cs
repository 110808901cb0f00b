using System;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Capacity class model
    /// </summary>
    public class CapacityData
    {
        /// <summary>
        /// Gets or sets the CapacityData type
        /// </summary>
        public CapacityDataType Type { get; set; }

        /// <summary>
        /// Gets or sets Name of CapacityData
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets CapacityData required value
        /// </summary>
        public double RequiredValue { get; set; }

        /// <summary>
        /// Gets or sets CapacityData current value
        /// </summary>
        public double CurrentValue { get; set; }
    }
}
