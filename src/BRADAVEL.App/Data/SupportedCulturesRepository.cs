/*
 * Builds the list of cultures the app can use from the stored SupportedCulture records.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRADAVEL.App.Services;

namespace BRADAVEL.App.Data
{
    public class SupportedCulturesRepository : Repository<SupportedCulture>, ISupportedCulturesRepository
    {
        #region Constructor(s).

        public SupportedCulturesRepository(IUnitOfWork unitOfWork) : base(unitOfWork) { }
        #endregion
        #region Public methods.

        /// <summary>
        /// Walks the records in Name order, so the first record for a given culture string is the
        /// one kept.
        /// </summary>
        public IEnumerable<CultureInfo> GetSupportedCultures()
        {
            var cultures = new List<CultureInfo>();
            foreach (var c in this.Get().OrderBy(p => p.Name))
            {
                // Skips a culture string that equals the Name of a culture already in the list.
                if(!cultures.Exists(p => p.Name == c.Culture))
                {
                    try
                    {
                        // The CultureInfo constructor throws for an unknown culture name; the
                        // empty catch skips that record and keeps the remaining ones.
                        cultures.Add(new CultureInfo(c.Culture));
                    }
                    catch { }
                }
            }
            return cultures;
        }
        #endregion
    }
}
