/*
 * Declares synchronization steps for reference data: translations, countries, criteria,
 * categories, supply chain groups and levels, resources and orphan questionnaire structures. Most
 * of these return bool. CheckForUpdates returns a map of string keys to flags, and
 * SyncMobileResources accepts a map of the same shape.
 */
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Services
{
    public interface ISynchronizationService
    {
        public bool SyncTranslations();
        public Task<bool> SyncMobileResources(Dictionary<string, bool> contentToUpdate, CancellationToken cancellationToken = default);
        public Task<Dictionary<string, bool>> CheckForUpdates(CancellationToken cancelationToken = default);
        public bool SyncOrphanQuestionnaireStructures();
        public bool SyncCountries();
        public bool SyncCriteria();
        public bool SyncCategories();
        public void SyncQuestionnaireTranslations();
        public bool SyncSupplyChainGroups();
        public bool SyncSupplyChainLevels();
        public bool SyncResources();

    }
}
