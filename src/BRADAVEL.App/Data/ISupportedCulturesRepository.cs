/*
 * Repository of SupportedCulture records whose extra query returns CultureInfo values rather than
 * the stored records.
 */
using System.Collections.Generic;
using System.Globalization;
using BRADAVEL.App.Services;

namespace BRADAVEL.App.Data
{
    public interface ISupportedCulturesRepository : IRepository<SupportedCulture>
    {
        IEnumerable<CultureInfo> GetSupportedCultures();

    }
}
