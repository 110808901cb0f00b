using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BRADAVEL.App.Model;
using Xunit;

namespace BRADAVEL.App.Tests
{
    /// <summary>
    /// The dashboard, the requirements wizard and the attachments/comments/flags overviews (jobs
    /// 21-23), reached from the menu of an answered questionnaire, and the score aggregation rules
    /// of DashboardDataSource.
    /// </summary>
    public class DashboardTests
    {
        /// <summary>
        /// From the start (the update check's alert first): a standalone questionnaire created,
        /// opened, and 2.1's first question answered Yes and saved. That makes E3-01 score 1 of 1
        /// and E3-02 (with its child E3-02.1) applicable at 0 of 2; E3-03 and E5-01 stay at 0.
        /// </summary>
        static readonly string[] CreateAndAnswer =
        {
            "y", "tap {Questionnaire}", "tap {Create]}",
            "pick {Country *=>Picker} 0", "type {Location *=>Entry} Nairobi", "pick {Supply Chain Level *=>Picker} 0",
            "type {Created by *=>Entry} Ann", "tap {[Save]}",
            "tap {Nairobi Level}", "1", "tap {2 Storage}", "tap {2.1 Cold storage=>FAChevronRight}",
            "tap {[Yes]}", "tap {[Save]}"
        };

        [Fact]
        public void Job21_DashboardAggregatesTheScoresAndDrillsDown()
        {
            new Server();
            var phone = new Phone();

            var screen = phone.Play(CreateAndAnswer.Concat(new[]
            {
                "tap {Dashboard]}", "tap {Tab: Category Score}", "tap {INF 33.33%}", "tap {E3-02 [1]}"
            }).ToArray());

            // Heat map: E3 x INF = 1 of 3, E3 row = 1 of 5, overall = 1 of 6.
            var heatMap = screen.Substring(screen.IndexOf("=== Heat map", StringComparison.Ordinal));
            Assert.Matches(@"\[E3\]\s+\d+\. \[33\]\s+\d+\. \[0\]\s+\d+\. \[20\]", heatMap);
            Assert.Matches(@"TOTAL\s+\d+\. \[33\]\s+\d+\. \[0\]\s+\d+\. \[17\]", heatMap);
            Assert.Contains("[MGT 0% Management]", screen);
            // A node with children opens DetailChartPage with the node beside its child.
            var detail = Phone.Last(screen);
            Assert.Contains("E3-02 - Cold storage is monitored", detail);
            Assert.Contains("[E3-02 0 Cold storage is monitored]", detail);
            Assert.Contains("[E3-02.1 0 Monitoring devices are used]", detail);

            // A leaf opens QuestionRequirementPage; the capacity bar shows its alert; back leaves.
            screen = phone.Play("tap {Nairobi Level}", "1", "tap {Dashboard]}", "tap {Tab: Criterion Score}",
                "tap {E3 20%}", "tap {E3-01 1}", "back", "tap {Tab: Storage Capacity}", "tap {Positive 0%}", "",
                "back");
            Assert.Contains("The store keeps vaccines in working cold storage.", screen);
            Assert.Contains("--- alert: Storage Capacity: Positive ---\nRequired capacity: 0", screen);
            Assert.Contains("Available capacity: 0", screen);
            Assert.Contains("Technical ID", Phone.Last(screen));

            // A supply adequacy question with no stock status table beside it: the dashboard still opens.
            var realm = Realms.Realm.GetInstance(new Realms.RealmConfiguration(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "evm.realm")));
            realm.Write(() => realm.All<Question>().Where(q => q.Code == "q9").ToList().ForEach(q => q.SecondaryType = "StockStatusSupplyAdequacy"));
            Assert.Matches(@"TOTAL\s+\d+\. \[33\]", Phone.Last(phone.Play("tap {Nairobi Level}", "1", "tap {Dashboard]}")));

            // With no applicable requirement the dashboard only says so.
            realm.Write(() => realm.All<Requirement>().ToList().ForEach(r => r.IsApplicable = false));
            screen = phone.Play("tap {Nairobi Level}", "1", "tap {Dashboard]}", "");
            Assert.Contains("No applicable requirements", screen);
        }

        [Fact]
        public void Job22_RequirementsWizardFiltersByCriteriaAndCategories()
        {
            new Server();
            var phone = new Phone();

            var screen = phone.Play(CreateAndAnswer.Concat(new[]
            {
                "tap {Requirements]}", "tap {E5 Transport=>Transport=>FAInfoCircle}", "tap {[E5 Transport}", "tap {[Categories]}",
                "tap {[MGT Management}", "tap {[Requirements]}", "tap {Criteria and Categories}"
            }).ToArray());

            // Only E5 is ticked, so only MGT is offered, and the requirements carry E5 and MGT.
            Assert.Contains("Vehicles and transport equipment are fit for purpose.", screen);
            var categories = screen.Substring(screen.LastIndexOf("=== Categories", StringComparison.Ordinal));
            Assert.DoesNotContain("INF Infrastructure", categories);
            var requirements = Phone.Last(screen);
            Assert.Contains("MGT: Management", requirements);
            Assert.Contains("E5: Transport", requirements);
            Assert.Contains("[E3-03 Store records are complete 0 %]", requirements);
            Assert.Contains("[E5-01 Vehicles are fit for purpose 0 %]", requirements);
            Assert.DoesNotContain("E3-01", requirements);

            // All on both pages lists every requirement with its score; a tap opens its detail and
            // the Back buttons go a step back each.
            screen = phone.Play("tap {Nairobi Level}", "1", "tap {Requirements]}", "tap {[]}", "tap {[Categories]}",
                "tap {[]}", "tap {[Requirements]}", "tap {[E3-01}", "back", "tap {[Categories]}", "tap {[Criteria]}",
                "tap {[Back]}");
            Assert.Contains("[E3-01 Cold storage is available 100 %]", screen);
            Assert.Contains("[E3-02.1 Monitoring devices are used 0 %]", screen);
            Assert.Contains("The store keeps vaccines in working cold storage.", screen);
            Assert.Matches(@"=== Requirements ===[^=]*=== Categories ===[^=]*=== Criteria ===[^=]*=== Nairobi ===[^=]*Technical ID[^=]*$", screen);
        }

        [Fact]
        public void Job23_AttachmentsCommentsAndFlagsOverviews()
        {
            new Server();
            var phone = new Phone();

            // A note, two photos and a flag on the first question of section 1.
            phone.Play(CreateAndAnswer.Concat(new[]
            {
                "tap {1 General information}", "tap {Name of the store=>FAStickyNoteO}", "type {Editor} Door lock broken",
                "tap {[Save]}", "tap {Name of the store=>FAPaperclip}", "tap {Add...}", "1", "tap {Add...}", "1", "back",
                "tap {Name of the store=>FAFlagO}"
            }).ToArray());

            var screen = phone.Play("tap {Nairobi Level}", "1",
                "tap {Comments]}", "tap {1 General information - 1 comment(s)=>FAChevronRight}",
                "tap {Flags]}", "tap {1 General information - 1 flagged question(s)=>FAChevronRight}",
                "tap {Attachments]}", "tap {1 General information - 2 attachment(s)=>FAChevronRight}",
                "tap {attachment(s)]=>FAExternalLink}", "tap {attachment(s)]=>FATrashO}", "n", "tap {[1 General information - 2 attachment(s)]}");
            Assert.Contains("There are 1 comments for this questionnaire", screen);
            Assert.Matches(@"1 General information - 1 comment\(s\) \{FAChevronDown\} q1 Name of the store .*Door lock broken", screen);
            Assert.Contains("There are 1 flagged question(s) for this questionnaire", screen);
            Assert.Contains("There are 2 attachments in this questionnaire ( 0 Mb )", screen);
            Assert.StartsWith(Path.Combine(phone.DataDir, "EvmFiles"), Xamarin.Essentials.Launcher.Opened.Last());
            // Cancel keeps the photos; the section title jumps to the section.
            Assert.Contains("=== 1 General information ===", Phone.Last(screen));

            screen = phone.Play("tap {Nairobi Level}", "1", "tap {Attachments]}",
                "tap {1 General information - 2 attachment(s)=>FAChevronRight}", "tap {attachment(s)]=>FATrashO}", "y");
            Assert.Contains("Remove resource?", screen);
            Assert.Contains("There are 1 attachments in this questionnaire", Phone.Last(screen));
            Assert.Contains("1 General information - 1 attachment(s)", Phone.Last(screen));
        }

        static Category Category(string id, string code, string parentId = null) =>
            new Category { Id = id, VersionId = "v", Code = code, Name = code + " name", CategoryParentId = parentId };

        static Criterion Criterion(string id, string code, string parentId = null) =>
            new Criterion { Id = id, VersionId = "v", Code = code, Name = code + " name", CriterionParentId = parentId };

        static DashboardDataRequirement Requirement(string code, Category category, Criterion criterion, double score, string max, string parentId = null)
        {
            var requirement = new Requirement
            {
                Id = code, VersionId = "v", Code = code, Name = code + " name", Category = category, Score = score,
                MaximumScore = max, RequirementParentId = parentId, IsApplicable = true
            };
            requirement.Criteria.Add(criterion);
            return new DashboardDataRequirement(requirement);
        }

        /// <summary>
        /// INF (with sub-category INF1), MGT and an unused ZZ; criteria E3 (with sub-criterion
        /// E3.1), E5 and an unused E9. R2A is a child of R2 and counts in no sum.
        /// </summary>
        static DashboardDataSource Source(List<CapacityData> storage = null)
        {
            var inf = Category("inf", "INF");
            var inf1 = Category("inf1", "INF1", "inf");
            var mgt = Category("mgt", "MGT");
            var e3 = Criterion("e3", "E3");
            var e31 = Criterion("e31", "E3.1", "e3");
            var e5 = Criterion("e5", "E5");
            var requirements = new List<DashboardDataRequirement>
            {
                Requirement("R1", inf, e3, 1, "2"),
                Requirement("R2", inf1, e31, 3, "4"),
                Requirement("R2A", inf, e3, 10, "10", "R2"),
                Requirement("R3", mgt, e5, 0, null),
                Requirement("R4", mgt, e5, 2, "0"),
            };
            var categories = new[] { inf, inf1, mgt, Category("zz", "ZZ") }.Select(c => new DashboardDataCategory(c)).ToList();
            var criteria = new[] { e3, e31, e5, Criterion("e9", "E9") }.Select(c => new DashboardDataCriterion(c)).ToList();
            return new DashboardDataSource(requirements, criteria, categories, storage ?? new List<CapacityData>(),
                new List<CapacityData>(), new Dictionary<string, double>());
        }

        [Fact]
        public void ScoresByCategoryAndCriterionSumTheTopLevelRequirements()
        {
            var source = Source();

            // Sums of scores over sums of maxima, children left out; a category takes its
            // sub-categories by code, a criterion its sub-criteria; a score against no maximum is
            // full; a top-level category with no requirement scores 0, a criterion has no row.
            Assert.Equal(new[] { "INF", "MGT", "ZZ" }, source.CategoriesData.Select(c => c.Code));
            Assert.Equal(new[] { 4 / 6.0 * 100, 100, 0 }, source.CategoriesData.Select(c => c.Score));
            Assert.Equal(new[] { "E3", "E5" }, source.CriteriaData.Select(c => c.Code));
            Assert.Equal(new[] { 4 / 6.0 * 100, 100 }, source.CriteriaData.Select(c => c.Score));

            // A heat map cell holds the requirements under both; an empty one shows no score.
            var cell = source.Cells.Single(c => c.CategoryId == "inf" && c.CriterionId == "e3");
            Assert.True(cell.ShowScore);
            Assert.Equal(67, cell.Score);
            Assert.False(source.Cells.Single(c => c.CategoryId == "inf" && c.CriterionId == "e5").ShowScore);
            Assert.Equal(100, source.Cells.Single(c => c.CategoryId == "mgt" && c.CriterionId == "e5").Score);

            // The requirement tree: roots in natural order, children under their parent.
            Assert.Equal(new[] { "R1", "R2", "R3", "R4" }, source.RequirementsData.Select(r => r.Code));
            Assert.Equal("R2A", source.RequirementsData[1].Children.Single().Code);

            // Capacity: current over required, capped at 100; nothing required of something is 100.
            var capacities = Source(new List<CapacityData>
            {
                new CapacityData { Type = CapacityDataType.StorageVolumePositive, CurrentValue = 3, RequiredValue = 4 },
                new CapacityData { Type = CapacityDataType.StorageVolumeNegative, CurrentValue = 37, RequiredValue = 8 },
                new CapacityData { Type = CapacityDataType.StorageVolumeDry, CurrentValue = 5, RequiredValue = 0 },
                new CapacityData { Type = CapacityDataType.StorageVolumeCoolantPack, CurrentValue = 0, RequiredValue = 0 },
            }).StorageCapacities;
            Assert.Equal(new[] { 75.0, 100, 100, 0 }, capacities.Select(c => c.Score));
        }

        [Fact]
        public void FilteredRequirementsAndScoresFollowTheSelection()
        {
            var source = Source();

            // Both filters by code prefix, roots only with their children; unknown ids filter
            // nothing.
            var filtered = source.GetFilteredRequirements("inf", "e3");
            Assert.Equal(new[] { "R1", "R2" }, filtered.Select(r => r.Code));
            Assert.Equal("R2A", filtered[1].Children.Single().Code);
            Assert.Equal(4, filtered[1].MaxScore);
            Assert.Empty(source.GetFilteredRequirements("mgt", "e3"));
            Assert.Equal(new[] { "R3", "R4" }, source.GetFilteredRequirements("mgt", null).Select(r => r.Code));
            Assert.Equal(new[] { "R1", "R2", "R3", "R4" }, source.GetFilteredRequirements(null, "nothing").Select(r => r.Code));

            // A category gives one score per criterion it holds, a criterion one per category;
            // an id that is neither gives nothing.
            var byCriterion = source.GetFilteredScores("inf");
            Assert.Equal(new[] { "E3" }, byCriterion.Select(s => s.Code));
            Assert.Equal(4 / 6.0 * 100, byCriterion[0].Score);
            var byCategory = source.GetFilteredScores("e5");
            Assert.Equal(new[] { "MGT" }, byCategory.Select(s => s.Code));
            Assert.Equal(100, byCategory[0].Score);
            Assert.Empty(source.GetFilteredScores("nothing"));
        }
    }
}
