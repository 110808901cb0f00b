// Stand-in for the Web API's content store: the reference sets, the questionnaire structure and the
// texts of each culture, read from the seed files in data/ (English) and data/content/{culture}.json
// (the other cultures' texts, by Id).
using Newtonsoft.Json.Linq;

namespace BRADAVEL.Server
{
    public sealed class Catalog
    {
        public const string BaseCulture = "en-US";

        private readonly string _folder;
        private readonly Dictionary<string, JArray> _sets = new Dictionary<string, JArray>();
        private readonly Dictionary<string, JArray> _translations = new Dictionary<string, JArray>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, JObject> _texts = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);

        public Catalog(string folder)
        {
            _folder = folder;
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "reference"), "*.json"))
            {
                _sets[Path.GetFileNameWithoutExtension(file)] = Read<JArray>(file);
            }
            _sets["structure"] = Read<JArray>(Path.Combine(folder, "structure.json"));
            _sets["questionnaires"] = Read<JArray>(Path.Combine(folder, "questionnaires.json"));
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "translations"), "*.json"))
            {
                _translations[Path.GetFileNameWithoutExtension(file)] = Read<JArray>(file);
            }
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "content"), "*.json"))
            {
                _texts[Path.GetFileNameWithoutExtension(file)] = Read<JObject>(file);
            }
        }

        public string FilesFolder => Path.Combine(_folder, "files");

        /// <summary>
        /// The served culture for a requested name: the same culture, else one of the same language,
        /// else English.
        /// </summary>
        public string Culture(string requested)
        {
            var served = _sets["languages"].Select(l => (string)l["Culture"]).ToList();
            if (string.IsNullOrWhiteSpace(requested))
            {
                return BaseCulture;
            }
            return served.FirstOrDefault(c => string.Equals(c, requested, StringComparison.OrdinalIgnoreCase))
                ?? served.FirstOrDefault(c => string.Equals(c.Split('-')[0], requested.Split('-')[0], StringComparison.OrdinalIgnoreCase))
                ?? BaseCulture;
        }

        public JArray Translations(string culture)
        {
            return Clone(_translations.TryGetValue(culture, out var rows) ? rows : _translations[BaseCulture]);
        }

        public JArray ColdChainEquipment(int type)
        {
            return _sets.TryGetValue($"coldchainequipment-e{type:000}", out var set) ? Clone(set) : new JArray();
        }

        public JArray Countries(string culture) => Localized("countries", "countries", "CountryId", culture);
        public JArray Vaccines() => Clone(_sets["vaccines"]);
        public JArray SupplyChainGroups(string culture) => Localized("supplychaingroups", "scgroup", "Id", culture);
        public JArray SupplyChainLevels(string culture) => Localized("supplychainlevels", "sclevel", "Id", culture);
        public JArray Versions() => Clone(_sets["versions"]);
        public JArray Languages() => Clone(_sets["languages"]);
        public JArray Categories(string culture) => Localized("categories", "categories", "Id", culture);
        public JArray Criteria(string culture) => Localized("criteria", "criteria", "Id", culture);
        public JArray VaccineTracers() => Clone(_sets["vaccinetracers"]);
        public JArray RequirementScores() => Clone(_sets["requirementscores"]);
        public JArray Locations() => Clone(_sets["locations"]);
        public JArray HeldQuestionnaires() => Clone(_sets["questionnaires"]);

        /// <summary>
        /// Resources with their Link made absolute on the server's own address, so the files it
        /// serves under /files can be fetched.
        /// </summary>
        public JArray Resources(string culture, string baseUrl)
        {
            var resources = Localized("resources", "resources", "Id", culture);
            foreach (var resource in resources)
            {
                var link = (string)resource["Link"];
                if (link != null && !Uri.IsWellFormedUriString(link, UriKind.Absolute))
                {
                    resource["Link"] = baseUrl + link;
                }
            }
            return resources;
        }

        /// <summary>
        /// The questionnaire structures with every section, question, option, requirement, category
        /// and criterion text in the culture's words.
        /// </summary>
        public JArray Structures(string culture)
        {
            var structures = Clone(_sets["structure"]);
            var texts = Texts(culture);
            foreach (var structure in structures)
            {
                foreach (var section in structure["Sections"])
                {
                    Overlay(section, texts, "sections", "Id");
                    foreach (var question in section["Questions"])
                    {
                        Overlay(question, texts, "questions", "Id");
                        foreach (var option in question["Options"])
                        {
                            Overlay(option, texts, "options", "Id");
                        }
                    }
                }
                foreach (var requirement in structure["Requirements"])
                {
                    Overlay(requirement, texts, "requirements", "Id");
                    Overlay(requirement["Category"], texts, "categories", "Id");
                    foreach (var criterion in requirement["Criteria"])
                    {
                        Overlay(criterion, texts, "criteria", "Id");
                    }
                }
            }
            return structures;
        }

        /// <summary>
        /// QuestionnaireTranslation of each asked version the server has a structure for: the
        /// texts of its sections, questions, options, requirements, criteria and categories, and the
        /// resources its requirements link to.
        /// </summary>
        public JArray QuestionnaireTranslations(IEnumerable<string> versionIds, string culture)
        {
            var result = new JArray();
            var structures = Structures(culture);
            foreach (var versionId in versionIds.Distinct())
            {
                var structure = structures.FirstOrDefault(s => (string)s["VersionId"] == versionId);
                if (structure == null)
                {
                    continue;
                }
                var requirements = structure["Requirements"];
                result.Add(new JObject
                {
                    ["VersionId"] = versionId,
                    ["CultureName"] = culture,
                    ["Sections"] = new JArray(structure["Sections"].Select(s => new JObject
                    {
                        ["Id"] = s["Id"],
                        ["Guidance"] = s["Guidance"],
                        ["Title"] = s["Title"],
                        ["Questions"] = new JArray(s["Questions"].Select(q => new JObject
                        {
                            ["Id"] = q["Id"],
                            ["Guidance"] = q["Guidance"],
                            ["Title"] = q["Title"],
                            ["Options"] = new JArray(q["Options"].Select(o => new JObject { ["Id"] = o["Id"], ["Title"] = o["Key"] }))
                        }))
                    })),
                    ["Requirements"] = new JArray(requirements.Select(r => new JObject { ["Id"] = r["Id"], ["Guidance"] = r["Guidance"], ["Title"] = r["Name"] })),
                    ["Criteria"] = new JArray(requirements.SelectMany(r => r["Criteria"]).GroupBy(c => (string)c["Id"]).Select(g => g.First())
                        .Select(c => new JObject { ["Id"] = c["Id"], ["Guidance"] = c["Guidance"], ["Title"] = c["Name"] })),
                    ["Categories"] = new JArray(requirements.Select(r => r["Category"]).GroupBy(c => (string)c["Id"]).Select(g => g.First())
                        .Select(c => new JObject { ["Id"] = c["Id"], ["Guidance"] = c["Guidance"], ["Title"] = c["Name"] })),
                    ["Resources"] = new JArray(requirements.SelectMany(r => r["Resources"].Select(rr => new JObject
                    {
                        ["ResourceId"] = rr["ResourceId"],
                        ["RequirementId"] = r["Id"],
                        ["AssessorPriority"] = rr["AssessorPriority"],
                        ["ManagerPriority"] = rr["ManagerPriority"],
                        ["SectionReference"] = rr["SectionReference"]
                    })))
                });
            }
            return result;
        }

        private JArray Localized(string set, string textsKey, string idField, string culture)
        {
            var items = Clone(_sets[set]);
            var texts = Texts(culture);
            foreach (var item in items)
            {
                Overlay(item, texts, textsKey, idField);
            }
            return items;
        }

        private JObject Texts(string culture)
        {
            return _texts.TryGetValue(culture, out var texts) ? texts : null;
        }

        /// <summary>
        /// Copies onto the item the culture's texts kept under its Id.
        /// </summary>
        private static void Overlay(JToken item, JObject texts, string key, string idField)
        {
            if (item is JObject target && texts?[key]?[(string)target[idField] ?? ""] is JObject words)
            {
                foreach (var word in words.Properties())
                {
                    target[word.Name] = word.Value.DeepClone();
                }
            }
        }

        private static JArray Clone(JArray array) => (JArray)array.DeepClone();

        private static T Read<T>(string file) where T : JToken
        {
            return (T)Json.Parse(File.ReadAllText(file));
        }
    }
}
