using Realms;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Country class
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Country : RealmObject
    {
        /// <summary>
        /// Gets or sets the country id
        /// </summary>
        [Preserve]
        public string CountryId { get; set; }

        /// <summary>
        /// Gets or sets code
        /// </summary>
        [Preserve]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets name
        /// </summary>
        [Preserve]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets ISO code
        /// </summary>
        [Preserve]
        public string ISOCode { get; set; }

        /// <summary>
        /// Gets or sets the LCID 
        /// </summary>
        [Preserve]
        public int ISOCodeLCID { get; set; }
    }
}
