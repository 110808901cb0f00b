/*
 * Looks up stored translation texts by resource key and culture.
 */
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Translation;

namespace BRADAVEL.App.Data
{
    public sealed class TranslationsRepository : Repository<TranslationResource>, ITranslationsRepository
    {
        #region Constructor(s).
        public TranslationsRepository(IUnitOfWork uow) : base(uow) { }
        #endregion

        #region Public methods.

        /// <summary>
        /// Both comparisons are ordinal and ignore case, so "Title" and "TITLE" match; returns the
        /// first match, or null when none exists.
        /// </summary>
        public TranslationResource GetTranslation(string resourceID, string culture)
        {
            // Get() is IEnumerable, so both Where filters run in memory over every stored
            // translation.
            var result = this.Get().Where(t => t.ResourceKey.Equals(resourceID, System.StringComparison.OrdinalIgnoreCase))
                .Where(t => t.CultureName.Equals(culture, System.StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Returns every stored translation record; no culture filter is applied here.
        /// </summary>
        public IEnumerable<TranslationResource> GetAllForCurrentCulture()
        {
            return this.Get();
        }

        #endregion
    }
}
