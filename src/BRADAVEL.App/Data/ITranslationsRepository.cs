/*
 * Repository of TranslationResource records, queried by resource id plus culture string, or as the
 * whole set for the current culture.
 */
using System.Collections.Generic;
using BRADAVEL.App.Translation;

namespace BRADAVEL.App.Data
{
    public interface ITranslationsRepository : IRepository<TranslationResource>
    {
        TranslationResource GetTranslation(string resourceID, string culture);

        IEnumerable<TranslationResource> GetAllForCurrentCulture();
    }
}
