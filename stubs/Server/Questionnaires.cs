// Stand-in for the Web API's assessments: the questionnaires the server holds (data/questionnaires.json),
// each built from the questionnaire structure of its version for its supply-chain level, blank or
// with the answers a user uploaded.
using Newtonsoft.Json.Linq;

namespace BRADAVEL.Server
{
    public sealed class Questionnaires
    {
        public const int StatusNew = 1;
        public const int StatusUploaded = 4;

        private readonly Catalog _catalog;
        private readonly Uploads _uploads;

        public Questionnaires(Catalog catalog, Uploads uploads)
        {
            _catalog = catalog;
            _uploads = uploads;
        }

        public JObject Held(string id)
        {
            return _catalog.HeldQuestionnaires().OfType<JObject>().FirstOrDefault(q => (string)q["Id"] == id);
        }

        /// <summary>
        /// QuestionnaireHeader of each held questionnaire as the user sees it: uploaded or not by
        /// them, and the other users who uploaded answers.
        /// </summary>
        public JArray Headers(string userName, string culture)
        {
            var userId = Uploads.UserId(userName);
            var countries = _catalog.Countries(culture);
            var levels = _catalog.SupplyChainLevels(culture);
            var headers = new JArray();
            foreach (JObject held in _catalog.HeldQuestionnaires())
            {
                var id = (string)held["Id"];
                var uploads = _uploads.For(id);
                var mine = uploads.FirstOrDefault(u => u.UserId == userId);
                headers.Add(new JObject
                {
                    ["Id"] = id,
                    ["VersionId"] = held["VersionId"],
                    ["AssessmentName"] = held["AssessmentName"],
                    ["CountryName"] = countries.FirstOrDefault(c => (string)c["CountryId"] == (string)held["CountryId"])?["Name"],
                    ["LocationName"] = held["LocationName"],
                    ["CreationDate"] = held["CreationDate"],
                    ["SupplyChainLevel"] = levels.FirstOrDefault(l => (string)l["Id"] == (string)held["SupplyChainLevelId"])?["Code"],
                    ["IsUploaded"] = mine != null,
                    ["Description"] = held["Description"],
                    ["Users"] = new JArray(uploads.Where(u => u.UserId != userId).OrderBy(u => u.UploadDate).Select(u => new JObject
                    {
                        ["Status"] = u.Status,
                        ["UploadDate"] = u.UploadDate,
                        ["UserId"] = u.UserId,
                        ["UserFullName"] = u.UserName
                    })),
                    ["IsMyFacilities"] = held["IsMyFacilities"],
                    ["StatusCode"] = mine != null ? StatusUploaded : held["StatusCode"]
                });
            }
            return headers;
        }

        /// <summary>
        /// The held questionnaire as a Questionnaire: the sections whose questions apply to its
        /// supply-chain group (and their parent sections), those questions only, and the requirements
        /// that have a maximum score for the group. With an upload, its answers are filled in.
        /// </summary>
        public JObject Build(JObject held, string culture, Upload upload)
        {
            var versionId = (string)held["VersionId"];
            var structure = _catalog.Structures(culture)
                .Where(s => (string)s["VersionId"] == versionId)
                .OrderByDescending(s => (int)s["Major"]).ThenByDescending(s => (int)s["Minor"])
                .FirstOrDefault();
            var level = _catalog.SupplyChainLevels(culture).First(l => (string)l["Id"] == (string)held["SupplyChainLevelId"]);
            var groupId = (string)level["GroupId"];
            var groupCode = (string)_catalog.SupplyChainGroups(culture).First(g => (string)g["Id"] == groupId)["Code"];
            var country = _catalog.Countries(culture).FirstOrDefault(c => (string)c["CountryId"] == (string)held["CountryId"]);

            var sections = new JArray();
            var requirements = new JArray();
            if (structure != null)
            {
                var all = structure["Sections"].ToList();
                bool Applies(JToken question) => question["SupplyChainLevels"].Any(l => (string)l["Id"] == groupId);
                var withQuestions = all.Where(s => s["Questions"].Any(Applies)).ToList();
                var parents = all.Where(s => withQuestions.Any(w => (string)w["ParentId"] == (string)s["Id"])).ToList();
                foreach (var section in all.Where(s => withQuestions.Contains(s) || parents.Contains(s)))
                {
                    var copy = (JObject)section.DeepClone();
                    copy["Questions"] = new JArray(section["Questions"].Where(Applies).Select(q => q.DeepClone()));
                    sections.Add(copy);
                }

                var scores = _catalog.RequirementScores();
                foreach (var requirement in structure["Requirements"])
                {
                    var score = scores.FirstOrDefault(s => (string)s["RequirementId"] == (string)requirement["Id"]
                        && (string)s["VersionId"] == (string)requirement["VersionId"]
                        && (string)s["SupplyChainCode"] == groupCode)?["Score"];
                    if (score != null && score.Type != JTokenType.Null)
                    {
                        var copy = (JObject)requirement.DeepClone();
                        copy["MaximumScore"] = score.ToString();
                        requirements.Add(copy);
                    }
                }
            }

            var questionnaire = new JObject
            {
                ["Id"] = held["Id"],
                ["VersionId"] = versionId,
                ["CountryName"] = country?["Name"],
                ["AssessmentName"] = held["AssessmentName"],
                ["LocationId"] = held["LocationId"],
                ["LocationName"] = held["LocationName"],
                ["CreationDate"] = held["CreationDate"],
                ["DownloadDate"] = null,
                ["LastModified"] = null,
                ["SupplyChainLevel"] = level["Code"],
                ["SupplyChainLevelName"] = level["Members"],
                ["SupplyChainGroupId"] = groupId,
                ["SupplyChainLevelId"] = level["Id"],
                ["StatusCode"] = held["StatusCode"],
                ["GpsLocation"] = null,
                ["ReachablePopulation"] = null,
                ["CompletionPercentage"] = 0.0,
                ["Sections"] = sections,
                ["AuthorName"] = held["AuthorName"],
                ["Description"] = held["Description"],
                ["IsOrphan"] = false,
                ["IsImported"] = false,
                ["IsProgrammeQuestionnaire"] = held["IsProgrammeQuestionnaire"],
                ["CountryId"] = held["CountryId"],
                ["OrphanQuestionnaireStructureId"] = null,
                ["OrphanQuestionnaireStructureVersionId"] = null,
                ["Requirements"] = requirements,
                ["IsConflicts"] = false,
                ["HasUnsolvedConflicts"] = false,
                ["MustBeMergedManually"] = false
            };

            if (upload != null)
            {
                FillIn(questionnaire, upload.Payload);
            }
            return questionnaire;
        }

        /// <summary>
        /// Puts a QuestionnairePayload's answers into the built questionnaire: header fields,
        /// answers, comments and flags by question Id, each copy of a repeatable section made again
        /// from its template, and the requirements' applicability and scores.
        /// </summary>
        private static void FillIn(JObject questionnaire, JObject payload)
        {
            foreach (var field in new[] { "StatusCode", "GpsLocation", "ReachablePopulation", "Description", "LocationName", "AuthorName" })
            {
                if (payload[field] != null)
                {
                    questionnaire[field] = payload[field].DeepClone();
                }
            }
            questionnaire["CompletionPercentage"] = payload.Value<double?>("CompletionPercentage") ?? 0.0;
            if (payload["Date"] != null && payload["Date"].Type != JTokenType.Null)
            {
                questionnaire["LastModified"] = payload["Date"].DeepClone();
            }

            var sections = (JArray)questionnaire["Sections"];
            foreach (var sent in payload["Sections"] ?? new JArray())
            {
                var id = (string)sent["Id"];
                var childId = (string)sent["RepeatableSectionChildId"];
                JObject target;
                if (childId != null)
                {
                    var template = sections.OfType<JObject>().FirstOrDefault(s => (string)s["Id"] == id
                        && (string)s["RepeatableSectionChildId"] == null && (bool)s["IsRepeatable"]);
                    if (template == null)
                    {
                        continue;
                    }
                    var number = sent.Value<int?>("RepeatableSectionChildNumber") ?? sections.Count(s => (string)s["Id"] == id);
                    target = (JObject)template.DeepClone();
                    target["IsRepeatable"] = false;
                    target["RepeatableSectionChildId"] = childId;
                    target["RepeatableSectionChildNumber"] = number;
                    target["Code"] = $"{template["Code"]}.{number}";
                    target["Title"] = $"{template["Title"]} {number}";
                    sections.Add(target);
                }
                else
                {
                    target = sections.OfType<JObject>().FirstOrDefault(s => (string)s["Id"] == id && (string)s["RepeatableSectionChildId"] == null);
                    if (target == null)
                    {
                        continue;
                    }
                }
                target["CompletionPercentage"] = sent.Value<double?>("CompletionPercentage") ?? 0.0;

                foreach (var answer in sent["Questions"] ?? new JArray())
                {
                    var question = target["Questions"].OfType<JObject>().FirstOrDefault(q => (string)q["Id"] == (string)answer["Id"]);
                    if (question == null)
                    {
                        continue;
                    }
                    foreach (var field in new[] { "Value", "Author", "Date", "IsApplicable", "IsFlagged", "CalculatorParameters", "CalculatedValue", "Comment" })
                    {
                        if (answer[field] != null)
                        {
                            question[field] = answer[field].DeepClone();
                        }
                    }
                    if (answer["Resources"] is JArray attachments)
                    {
                        question["Resources"] = attachments.DeepClone();
                    }
                }
            }

            foreach (var sent in payload["Requirements"] ?? new JArray())
            {
                var requirement = questionnaire["Requirements"].OfType<JObject>().FirstOrDefault(r => (string)r["Id"] == (string)sent["Id"]
                    && (string)r["VersionId"] == (string)sent["VersionId"]);
                if (requirement != null)
                {
                    requirement["IsApplicable"] = sent["IsApplicable"]?.DeepClone() ?? true;
                    requirement["Score"] = sent["Score"]?.DeepClone() ?? 0.0;
                }
            }
        }
    }
}
