// Stand-in for the Web API's update check: the hash of each content set as the server serves it,
// made the way the app hashes its local copy (SynchronizationService.GetContentHash: the same
// ordering and projections, Newtonsoft JSON with MyContractResolver, HMAC-MD5 with key "key", Base64),
// through the app's own models, contract resolver and welsaFen HMACMD5.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BRADAVEL.App.Domain.Entities;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using BRADAVEL.App.Translation;
using SupplyChainLevel = BRADAVEL.App.Model.SupplyChainLevel;
using Version = BRADAVEL.App.Model.Version;

namespace BRADAVEL.Server
{
    public static class ContentHashes
    {
        /// <summary>
        /// The keys of api/checkupdates, one per content set.
        /// </summary>
        public static readonly string[] Keys =
        {
            "trans", "cce3", "cce4", "cce5", "countries", "vaccines", "scgroup", "sclevel", "versions", "res", "orphan",
            "cultures", "categories", "criteria", "tracers", "reqscores"
        };

        public static Dictionary<string, string> For(Catalog catalog, string culture)
        {
            return new Dictionary<string, string>
            {
                ["trans"] = Hash(Models<TranslationResource>(catalog.Translations(culture).OrderBy(t => (string)t["ResourceKey"]))),
                ["cce3"] = Hash(Models<ColdChainEquipmentE003>(catalog.ColdChainEquipment(3).OrderBy(c => (string)c["Id"]))),
                ["cce4"] = Hash(Models<ColdChainEquipmentE004>(catalog.ColdChainEquipment(4).OrderBy(c => (string)c["Id"]))),
                ["cce5"] = Hash(Models<ColdChainEquipmentE005>(catalog.ColdChainEquipment(5).OrderBy(c => (string)c["Id"]))),
                ["countries"] = Hash(Models<Country>(catalog.Countries(culture))),
                ["vaccines"] = Hash(Models<V3PVaccine>(catalog.Vaccines())),
                ["scgroup"] = Hash(Models<SupplyChainGroup>(catalog.SupplyChainGroups(culture))),
                ["sclevel"] = Hash(Models<SupplyChainLevel>(catalog.SupplyChainLevels(culture)).OrderBy(l => l.Code)
                    .Select(l => new { l.Id, l.Code, l.GroupId, l.Members })),
                ["versions"] = Hash(Models<Version>(catalog.Versions())),
                ["res"] = Hash(Models<Resource>(catalog.Resources(culture, "")).Select(r => new { r.Code, r.Title, r.LastUpdate })
                    .OrderBy(r => r.Code ?? r.Title)),
                ["orphan"] = Hash((string)catalog.Structures(culture).OrderByDescending(o => (int)o["Major"]).ThenByDescending(o => (int)o["Minor"])
                    .FirstOrDefault()?["VersionId"]),
                ["cultures"] = Hash(Models<SupportedCulture>(catalog.Languages().OrderBy(s => (string)s["Culture"]))),
                ["criteria"] = Hash(Models<CriterionGeneral>(catalog.Criteria(culture)
                    .OrderBy(c => (string)c["Code"]).ThenBy(c => (string)c["VersionId"]).ThenBy(c => (string)c["Id"]))),
                ["categories"] = Hash(Models<CategoryGeneral>(catalog.Categories(culture)
                    .OrderBy(c => (string)c["Code"]).ThenBy(c => (string)c["VersionId"]).ThenBy(c => (string)c["Id"]))),
                ["tracers"] = Hash(Models<VaccineTracer>(catalog.VaccineTracers()).OrderBy(c => c.Code)
                    .Select(c => new { c.Code, Options = c.Options.OrderBy(o => o).ToList() })),
                ["reqscores"] = Hash(Models<RequirementMaxScore>(catalog.RequirementScores())
                    .Select(s => new { s.RequirementId, s.VersionId, s.SupplyChainCode, s.Score })
                    .OrderBy(c => c.RequirementId).ThenBy(c => c.VersionId).ThenBy(c => c.SupplyChainCode))
            };
        }

        /// <summary>
        /// True for each key whose hash the client sent differs from the server's, or that it did
        /// not send: every key is answered.
        /// </summary>
        public static Dictionary<string, bool> Compare(Dictionary<string, string> server, IDictionary<string, string> client)
        {
            return Keys.ToDictionary(k => k, k => client == null || !client.TryGetValue(k, out var hash) || hash != server[k]);
        }

        private static List<T> Models<T>(IEnumerable<JToken> items)
        {
            return items.Select(i => i.ToObject<T>()).ToList();
        }

        private static string Hash(object content)
        {
            var json = JsonConvert.SerializeObject(content, Formatting.None, new JsonSerializerSettings { ContractResolver = MyContractResolver.Instance });
            return new welsaFen.Security.Cryptography.HMACMD5("key").ComputeHashToBase64String(json);
        }
    }
}
