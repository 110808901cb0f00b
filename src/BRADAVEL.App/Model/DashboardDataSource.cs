/*
 * Turns flat lists of requirements, categories and criteria into DashboardChartDataPoint lists and
 * heat-map cells for a dashboard. The constructor stores the three lists and runs CalculateScores,
 * which fills the score, tree and heat-map lists and writes percentage scores back onto the
 * category and criterion objects. After that, the constructor converts the storage, transport and
 * stock inputs into percentage points. Category, criterion and heat-map scores are the summed
 * Score over the summed MaximumScore of top-level requirements, passed through HandleDivision and
 * multiplied by 100. GetFilteredRequirements and GetFilteredScores read the same stored lists
 * later to answer filtered requests by category or criterion id. Hierarchies are linked by
 * ParentId in some places and matched by code prefix in others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Helpers;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Holds both the inputs and the computed chart data. The public lists are built by the
    /// constructor and CalculateScores, and the two GetFiltered methods return new lists without
    /// assigning any stored state.
    /// </summary>
    public class DashboardDataSource
    {
        /// <summary>
        /// The caller's lists are kept by reference. CalculateScores sets Score on the category and
        /// criterion objects in them, and every later query reads them as they stand.
        /// </summary>
        List<DashboardDataRequirement> Requirements { get; set; }
        List<DashboardDataCategory> Categories { get; set; }
        List<DashboardDataCriterion> Criteria { get; set; }

        /// <summary>
        /// RequirementsData is the full requirement tree. CategoriesData and CriteriaData hold one
        /// percentage per top-level category or used criterion. The RequirementsPer lists hold
        /// top-level requirement rows, each tagged in FilterMapping with the "Code - Name" label of
        /// the category or criterion it was built under.
        /// </summary>
        public List<DashboardChartDataPoint> RequirementsData { get; set; }
        public List<DashboardChartDataPoint> CategoriesData { get; set; }
        public List<DashboardChartDataPoint> CriteriaData { get; set; }
        public List<DashboardChartDataPoint> RequirementsPerCategory { get; set; }
        public List<DashboardChartDataPoint> RequirementsPerCriteria { get; set; }
        /// <summary>
        /// Filled only by the constructor after CalculateScores, so calling CalculateScores again
        /// leaves these as they are.
        /// </summary>
        public List<DashboardChartDataPoint> StorageCapacities { get; set; }
        public List<DashboardChartDataPoint> TransportCapacities { get; set; }

        /// <summary>
        /// Filled at the end of CalculateScores from sub-criteria whose codes start with "SY" (ISC
        /// lists) or "SCE" (SCE lists). StockStatusData comes from the constructor instead.
        /// </summary>
        public List<DashboardChartDataPoint> ISCData { get; set; }
        public List<DashboardChartDataPoint> SCEData { get; set; }
        public List<DashboardChartDataPoint> ISCRequirementData { get; set; }
        public List<DashboardChartDataPoint> SCERequirementData { get; set; }
        public List<DashboardChartDataPoint> StockStatusData { get; set; }

        /// <summary>
        /// One cell per pair of CategoriesData and CriteriaData entries, in category-major order.
        /// </summary>
        public List<HeatMapCell> Cells { get; set; }

        /// <summary>
        /// CalculateScores runs first and needs only the three stored lists. The capacity and stock
        /// inputs are converted afterwards and must not be null, because each is enumerated
        /// directly.
        /// </summary>
        public DashboardDataSource(List<DashboardDataRequirement> requirements, List<DashboardDataCriterion> criteria, List<DashboardDataCategory> categories, List<CapacityData> storageData, List<CapacityData> transportData, Dictionary<string, double> stockStatusData)
        {
            Requirements = requirements;
            Categories = categories;
            Criteria = criteria;
            CalculateScores();

            StorageCapacities = new List<DashboardChartDataPoint>();
            foreach (var item in storageData)
            {
                // Fill ratio as a percentage with two decimals, with midpoints rounded away from
                // zero. Example: current 45 of required 60 gives 0.75, so 75.00; current 1 of 3
                // gives 33.333..., so 33.33. Through HandleDivision, a zero or missing required
                // value gives 100 when the current value is positive and 0 otherwise.
                var val = Math.Round(HandleDivision(item.CurrentValue, item.RequiredValue) * 100,2, MidpointRounding.AwayFromZero);
                // Over-capacity is capped at 100: current 90 of required 60 gives 150, which is
                // stored as 100.
                if (val > 100)
                {
                    val = 100;
                }

                // Id carries the capacity type as text and Code the item name.
                StorageCapacities.Add(new DashboardChartDataPoint { Id = item.Type.ToString(), Code = item.Name, Score = val });
            }
            TransportCapacities = new List<DashboardChartDataPoint>();
            foreach (var item in transportData)
            {
                var val = Math.Round(HandleDivision(item.CurrentValue, item.RequiredValue) * 100,2, MidpointRounding.AwayFromZero);
                if (val > 100)
                {
                    val = 100;
                }
                TransportCapacities.Add(new DashboardChartDataPoint { Id = item.Type.ToString(), Code = item.Name, Score = val });
            }

            StockStatusData = new List<DashboardChartDataPoint>();
            // One point per key, in dictionary enumeration order, with the value taken unchanged
            // as the score.
            foreach (var item in stockStatusData.Keys)
            {
                StockStatusData.Add(new DashboardChartDataPoint { Code = item, Score = stockStatusData[item] });
            }
        }

        /// <summary>
        /// Builds a three-level requirement tree filtered by category and/or criterion. An id that
        /// matches nothing drops that filter, so two unmatched ids return every top-level
        /// requirement. Filters match by code prefix: category code "1" keeps a requirement in
        /// "1.2" but also one in "10". The filters only choose the top-level rows; the children
        /// under a kept row come from all requirements, unfiltered.
        /// </summary>
        public List<DashboardChartDataPoint> GetFilteredRequirements(string categoryId, string criterionId)
        {
            List<DashboardChartDataPoint> result = new List<DashboardChartDataPoint>();
            var category = Categories.FirstOrDefault(c => c.Id == categoryId);
            var criterion = Criteria.FirstOrDefault(c => c.Id == criterionId);

            var requirementsQuery = Requirements.AsEnumerable();
            if (category != null) { requirementsQuery = requirementsQuery.Where(c => c.Category.Code.StartsWith(category.Code)); }
            // A requirement passes when any one of its criteria has a code starting with the
            // chosen criterion's code, so criteria whose codes extend that code also qualify.
            if (criterion != null) { requirementsQuery = requirementsQuery.Where(c => c.Criteria.Any(cr => cr.Code.StartsWith(criterion.Code))); }

            // Filtering acts on requirements at every level, and only the top-level survivors
            // become first-level rows, ordered by SortComparer on Code.
            var requirements = requirementsQuery.ToList().OrderBy(r => r.Code, new SortComparer()).Where(r => r.ParentId == null).ToList();

            foreach (var r in requirements)
            {
                // Every node copies its requirement's Score and parses the text MaximumScore into
                // MaxScore. A null counts as zero, while double.Parse reads the current culture
                // and throws on text that is not a number.
                DashboardChartDataPoint level1 = new DashboardChartDataPoint()
                {
                    Id = r.Id,
                    Code = r.Code,
                    Score = r.Score,
                    FilterMapping = new List<string>(),
                    Name = r.Name,
                    MaxScore = double.Parse(r.MaximumScore ?? 0.ToString()),
                    Children = new List<DashboardChartDataPoint>()
                };

                // Second level: direct children of the row, ordered by SortComparer. The third
                // level below them keeps list order, and nothing deeper is included.
                var children = Requirements.Where(c => c.ParentId == r.Id).OrderBy(c => c.Code, new SortComparer()).ToList();
                foreach (var childL1 in children)
                {
                    DashboardChartDataPoint level2 = new DashboardChartDataPoint()
                    {
                        Id = childL1.Id,
                        Code = childL1.Code,
                        Score = childL1.Score,
                        FilterMapping = new List<string>(),
                        Name = childL1.Name,
                        MaxScore = double.Parse(childL1.MaximumScore ?? 0.ToString()),
                        Children = new List<DashboardChartDataPoint>()
                    };

                    var childrenL2 = Requirements.Where(rr => rr.ParentId == childL1.Id).ToList();
                    foreach (var childL2 in childrenL2)
                    {
                        level2.Children.Add(new DashboardChartDataPoint() { Id = childL2.Id, Code = childL2.Code, Score = childL2.Score, FilterMapping = new List<string>(), Name = childL2.Name, MaxScore = double.Parse(childL2.MaximumScore ?? 0.ToString()), Children = new List<DashboardChartDataPoint>() });
                    }

                    level1.Children.Add(level2);
                }

                result.Add(level1);
            }
            return result;
        }

        /// <summary>
        /// Breaks one category or criterion down by the other dimension. A category id gives one
        /// point per top-level criterion, and a criterion id gives one point per top-level
        /// category, each scored over the matching top-level requirements. The id is looked up in
        /// both lists, and when it matches neither, the result is empty.
        /// </summary>
        public List<DashboardChartDataPoint> GetFilteredScores(string id)
        {
            var category = Categories.FirstOrDefault(c => c.Id == id);
            var criterion = Criteria.FirstOrDefault(c => c.Id == id);

            var requirementsQuery = Requirements.AsEnumerable();
            // Each filter starts again from all requirements instead of narrowing the previous
            // one. So when the id matches both a category and a criterion, only the criterion
            // filter applies, while the category branch below still chooses the grouping.
            if (category != null) { requirementsQuery = Requirements.Where(c => c.Category.Code.StartsWith(category.Code)); }
            if (criterion != null) { requirementsQuery = Requirements.Where(c => c.Criteria.Any(cr => cr.Code.StartsWith(criterion.Code))); }

            var requirements = requirementsQuery.ToList();

            var result = new List<DashboardChartDataPoint>();
            if (category != null)
            {
                foreach (var c in Criteria.Where(c => c.ParentId == null).OrderBy(c => c.Code, new SortComparer()))
                {
                    // A criterion is listed when any filtered requirement, at any level, uses it,
                    // but only top-level requirements enter its score. If only sub-requirements
                    // carry the criterion, both sums are 0 and HandleDivision returns 0, so the
                    // point shows 0 instead of being left out.
                    if (requirements.Any(r => r.Criteria.Any(rc => rc.Code.StartsWith(c.Code))))
                    {
                        var reqs = requirements.Where(r => r.ParentId == null && r.Criteria.Any(rc => rc.Code.StartsWith(c.Code)));
                        var scoreSum = reqs.Sum(r => r.Score);
                        var maxScoreSum = reqs.Sum(r => double.Parse(r.MaximumScore ?? "0"));
                        // Achieved over possible points: scores 6 and 9 of maxima 10 and 20 give
                        // 15 / 30 = 0.5, so 50. Unlike the capacities, this value is neither
                        // rounded nor capped.
                        var requirementsScore = HandleDivision(scoreSum, maxScoreSum) * 100;

                        var dc = new DashboardChartDataPoint() { Code = c.Code, Id = c.Id, Description = c.Guidance, Score = requirementsScore, Name = c.Name };
                        result.Add(dc);
                    }
                }
            }
            else if (criterion != null)
            {
                foreach (var c in Categories.Where(ca => ca.ParentId == null).OrderBy(c => c.Code, new SortComparer()))
                {
                    // Mirrors the branch above with categories as the grouping, matched by
                    // category code prefix.
                    if (requirements.Any(r => r.Category.Code.StartsWith(c.Code)))
                    {
                        var reqs = requirements.Where(r => r.ParentId == null && r.Category.Code.StartsWith(c.Code));
                        var scoreSum = reqs.Sum(r => r.Score);
                        var maxScoreSum = reqs.Sum(r => double.Parse(r.MaximumScore ?? "0"));
                        var requirementsScore = HandleDivision(scoreSum, maxScoreSum) * 100;

                        var dc = new DashboardChartDataPoint() { Code = c.Code, Id = c.Id, Description = c.Guidance, Score = requirementsScore, Name = c.Name };
                        result.Add(dc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Ratio used by every score here, with fixed results where plain division would fail. A
        /// missing or zero divisor gives 1 when the dividend is positive and 0 otherwise, and a
        /// missing dividend or a NaN on either side gives 0. Examples: (3, 4) is 0.75, (5, 0) is 1,
        /// (0, 0) is 0 and (null, 10) is 0. Any other quotient is returned as is, so values above 1
        /// or below 0 pass through.
        /// </summary>
        protected static double HandleDivision(double? dividend, double? divisor)
        {
            if ((!divisor.HasValue || divisor.Value == 0) && dividend.HasValue && dividend.Value > 0)
            {
                return 1;
            }
            if (!divisor.HasValue || divisor.Value == 0 || !dividend.HasValue || double.IsNaN(dividend.Value) || double.IsNaN(divisor.Value))
            {
                return 0;
            }
            return dividend.Value / divisor.Value;
        }

        /// <summary>
        /// Rebuilds the category, criterion, heat-map, full-tree, ISC and SCE lists, in that order.
        /// The heat map reads CategoriesData, CriteriaData and both RequirementsPer lists, so it
        /// must run after them. Calling this again replaces each list with a new one and rewrites
        /// Score on the stored categories and criteria.
        /// </summary>
        public virtual void CalculateScores()
        {
            CategoriesData = new List<DashboardChartDataPoint>();
            RequirementsPerCategory = new List<DashboardChartDataPoint>();

            // Every top-level category gets an entry, even with no requirements; its score is then
            // 0, from HandleDivision(0, 0).
            foreach (var ca in Categories.Where(ca => ca.ParentId == null).OrderBy(c => c.Code, new SortComparer()))
            {
                // The score counts top-level requirements by category code prefix, whereas the
                // filter labels below follow ParentId links.
                var req = Requirements.Where(r => r.ParentId == null && r.Category.Code.StartsWith(ca.Code));
                var scoreSum = req.Sum(r => r.Score);
                var maxScoreSum = req.Sum(r => Convert.ToDouble(r.MaximumScore ?? "0"));
                ca.Score = HandleDivision(scoreSum, maxScoreSum) * 100;
                var d = new DashboardChartDataPoint() { Id = ca.Id, Code = ca.Code, Score = ca.Score, Name = ca.Name, FilterMapping = new List<string>(), Description = ca.Guidance };

                // Requirements at any level whose category is this one, a child of it or a
                // grandchild of it; deeper categories are not reached here.
                var items = Requirements.Where(r => r.Category.Id == ca.Id || r.Category.ParentId == ca.Id || (Categories.FirstOrDefault(cc => cc.Id == r.Category.ParentId)?.ParentId == ca.Id)).ToList();
                var filters = new HashSet<string>();
                // Criteria of those requirements, one per Id. A top-level criterion adds its own
                // label and a sub-criterion adds its direct parent's, so the HashSet keeps one
                // "Code - Name" label per parent even when several sub-criteria share it.
                foreach (var c in items.SelectMany(r => r.Criteria).GroupBy(c => c.Id).Select(g => g.FirstOrDefault()))
                {
                    if (c.ParentId == null)
                    {
                        filters.Add(c.Code + " - " + c.Name);
                    }
                    else if (c.ParentId != null)
                    {
                        var parentCriterion = Criteria.FirstOrDefault(cr => cr.Id == c.ParentId);
                        filters.Add(parentCriterion.Code + " - " + parentCriterion.Name);                        
                    }
                }

                d.FilterMapping.AddRange(filters);

                // One row per top-level requirement in the category, in list order, with two
                // levels of children below it.
                foreach (var r in Requirements.Where(r => r.ParentId == null && r.Category.Code.StartsWith(ca.Code)))
                {
                    DashboardChartDataPoint rRow = new DashboardChartDataPoint()
                    {
                        Id = r.Id,
                        Code = r.Code,
                        Score = r.Score,
                        FilterMapping = new List<string>(),
                        Name = r.Name,
                        MaxScore = double.Parse(r.MaximumScore ?? 0.ToString()),
                        Children = new List<DashboardChartDataPoint>(),
                    };

                    foreach (var childL1 in Requirements.Where(c => c.ParentId == r.Id))
                    {
                        DashboardChartDataPoint level2 = new DashboardChartDataPoint()
                        {
                            Id = childL1.Id,
                            Code = childL1.Code,
                            Score = childL1.Score,
                            FilterMapping = new List<string>(),
                            Name = childL1.Name,
                            MaxScore = double.Parse(childL1.MaximumScore ?? 0.ToString()),
                            Children = new List<DashboardChartDataPoint>()
                        };

                        level2.FilterMapping.Add(ca.Code + " - " + ca.Name);
                        foreach (var childL2 in Requirements.Where(rr => rr.ParentId == childL1.Id))
                        {
                            level2.Children.Add(new DashboardChartDataPoint() { Id = childL2.Id, Code = childL2.Code, Score = childL2.Score, FilterMapping = new List<string> { ca.Code + " - " + ca.Name }, Name = childL2.Name, MaxScore = double.Parse(childL2.MaximumScore ?? 0.ToString()), Children = new List<DashboardChartDataPoint>() });
                        }

                        rRow.Children.Add(level2);
                    }

                    // The heat map later picks this row for the category by this label on the row
                    // itself.
                    rRow.FilterMapping.Add(ca.Code + " - " + ca.Name);
                    rRow.Children.ForEach(cc =>
                    {
                        cc.FilterMapping.Add(ca.Code + " - " + ca.Name);
                        cc.Children.ForEach(ccc => ccc.FilterMapping.Add(ca.Code + " - " + ca.Name));
                    });

                    RequirementsPerCategory.Add(rRow);
                }


                CategoriesData.Add(d);
            }


            CriteriaData = new List<DashboardChartDataPoint>();
            RequirementsPerCriteria = new List<DashboardChartDataPoint>();

            // Unlike categories, a top-level criterion gets an entry only when some requirement at
            // any level uses it (by IsEqual) or one of its direct sub-criteria. An unused
            // criterion therefore has no heat-map column.
            foreach (var cr in Criteria.Where(c => c.ParentId == null).OrderBy(c => c.Code, new SortComparer()))
            {
                if (Requirements.Any(r => r.Criteria.Any(c => c.IsEqual(cr)) || r.Criteria.Any(c => c.ParentId == cr.Id)))
                {
                    // Sums use top-level requirements only, so a criterion used only below the top
                    // level scores HandleDivision(0, 0), which is 0.
                    var scoreSum = Requirements.Where(r => r.ParentId == null && (r.Criteria.Any(c => c.IsEqual(cr)) || r.Criteria.Any(c => c.ParentId == cr.Id))).Sum(r => r.Score);
                    var maxScoreSum = Requirements.Where(r => r.ParentId == null && (r.Criteria.Any(c => c.IsEqual(cr)) || r.Criteria.Any(c => c.ParentId == cr.Id))).Sum(r => Convert.ToDouble(r.MaximumScore ?? "0"));
                    cr.Score = HandleDivision(scoreSum, maxScoreSum) * 100;
                    var d = new DashboardChartDataPoint() { Id = cr.Id, Code = cr.Code, Score = cr.Score, Name = cr.Name, FilterMapping = new List<string>(), Description = cr.Guidance };

                    // Categories of every requirement that uses the criterion, made distinct by
                    // Id, Name, Code and ParentId, since anonymous types compare by value. Each
                    // category is replaced by the label of its root, found by following ParentId
                    // upward, so the list can hold the same root label more than once.
                    foreach (var category in Requirements.Where(r => r.Criteria.Any(c => c.IsEqual(cr)) || r.Criteria.Any(c => c.ParentId == cr.Id)).Select(r => new { r.Category.Id, r.Category.Name, r.Category.Code, r.Category.ParentId }).Distinct().OrderBy(x => x, new SortComparer()))
                    {
                        var name = category.Code + " - " + category.Name;
                        var cat = category;
                        if (cat.ParentId != null)
                        {
                            while (cat.ParentId != null)
                            {
                                cat = Categories.Where(c => c.Id == cat.ParentId).Select(c => new { c.Id, c.Name, c.Code, c.ParentId })
                                    .FirstOrDefault();
                            }
                            name = cat.Code + " - " + cat.Name;
                        }
                        d.FilterMapping.Add(name);
                    }


                    // Built like the category rows, one per top-level requirement that uses the
                    // criterion, then labelled with the criterion's "Code - Name".
                    foreach (var r in Requirements.Where(r => r.ParentId == null && (r.Criteria.Any(c => c.IsEqual(cr)) || r.Criteria.Any(c => c.ParentId == cr.Id))))
                    {
                        DashboardChartDataPoint rRow = new DashboardChartDataPoint()
                        {
                            Id = r.Id,
                            Code = r.Code,
                            Score = r.Score,
                            FilterMapping = new List<string>(),
                            Name = r.Name,
                            MaxScore = double.Parse(r.MaximumScore ?? 0.ToString()),
                            Children = new List<DashboardChartDataPoint>()
                        };
                        foreach (var childL1 in Requirements.Where(rr => rr.ParentId == r.Id))
                        {
                            DashboardChartDataPoint level2 = new DashboardChartDataPoint()
                            {
                                Id = childL1.Id,
                                Code = childL1.Code,
                                Score = childL1.Score,
                                FilterMapping = new List<string>(),
                                Name = childL1.Name,
                                MaxScore = double.Parse(childL1.MaximumScore ?? 0.ToString()),
                                Children = new List<DashboardChartDataPoint>()
                            };

                            foreach (var childL2 in Requirements.Where(rr => rr.ParentId == childL1.Id))
                            {
                                level2.Children.Add(new DashboardChartDataPoint() { Id = childL2.Id, Code = childL2.Code, Score = childL2.Score, FilterMapping = new List<string>(), Name = childL2.Name, MaxScore = double.Parse(childL2.MaximumScore ?? 0.ToString()), Children = new List<DashboardChartDataPoint>() });
                            }

                            rRow.Children.Add(level2);
                        }

                        rRow.FilterMapping.Add(cr.Code + " - " + cr.Name);
                        rRow.Children.ForEach(cc =>
                        {
                            cc.FilterMapping.Add(cr.Code + " - " + cr.Name);
                            cc.Children.ForEach(ccc => ccc.FilterMapping.Add(cr.Code + " - " + cr.Name));
                        });

                        RequirementsPerCriteria.Add(rRow);
                    }


                    CriteriaData.Add(d);
                }
            }

            // A requirement counts for a category-criterion pair when it has a row under the
            // criterion and a row under the category with the same Code. The category-side rows
            // are the ones summed.
            Cells = new List<HeatMapCell>();
            foreach (var ca in CategoriesData)
            {
                foreach (var cr in CriteriaData)
                {
                    // The FilterMapping checks select the rows built under this criterion and this
                    // category. The Join pairs them on Code, so a code that occurs in several rows
                    // on either side is counted once per matching pair.
                    var reqsPerCat = RequirementsPerCriteria.Where(r => r.FilterMapping.Contains(cr.Code + " - " + cr.Name)).Join(RequirementsPerCategory.Where(r => r.FilterMapping.Contains(ca.Code + " - " + ca.Name)), p => p.Code, q => q.Code, (p, q) => q);

                    // ShowScore is false when the pair shares no requirement, and the score then
                    // stays 0.
                    bool showValue = reqsPerCat.Any();
                    double? val = 0;

                    if (showValue)
                    {
                        double scores = 0;
                        double maxScores = 0;

                        foreach (var r in reqsPerCat)
                        {
                            scores += r.Score;
                            maxScores += r.MaxScore;
                        }

                        // Example: shared requirements scoring 3 and 4 out of 5 each give 7 / 10,
                        // so 70. Math.Round then rounds to a whole number with its default to-even
                        // midpoint rule, so 2.5 becomes 2 and 3.5 becomes 4.
                        val = HandleDivision(scores, maxScores) * 100;
                    }

                    Cells.Add(new HeatMapCell
                    {
                        CategoryId = ca.Id,
                        CriterionId = cr.Id,
                        CategoryCode = ca.Code + " - " + ca.Name,
                        CriterionCode = cr.Code + " - " + cr.Name,
                        Score = Math.Round((double)val),
                        ShowScore = showValue
                    });
                }
            }

            // Full requirement tree: roots and non-roots are each ordered by SortComparer on Code,
            // and each non-root node is added to its parent's Children. The attached nodes are the
            // same objects held in the non-root list, so the tree reaches any depth, and children
            // appear in that list's sorted order.
            var roots = Requirements.Where(r => r.ParentId == null).Select(r => { var d = new DashboardChartDataPoint() { Id = r.Id, Code = r.Code, Score = r.Score, FilterMapping = new List<string>(), Name = r.Name }; d.MaxScore = double.Parse(r.MaximumScore ?? 0.ToString()); d.Children = new List<DashboardChartDataPoint>(); return d; }).OrderBy(r => r.Code, new SortComparer()).ToList();
            var nonRoots = Requirements.Where(r => r.ParentId != null).Select(r => { var d = new DashboardChartDataPoint() { Id = r.Id, Code = r.Code, ParentId = r.ParentId, Score = r.Score, FilterMapping = new List<string>(), Name = r.Name }; d.MaxScore = double.Parse(r.MaximumScore ?? 0.ToString()); d.Children = new List<DashboardChartDataPoint>(); return d; }).OrderBy(r => r.Code, new SortComparer()).ToList();
            foreach (var c in nonRoots)
            {
                var p = roots.FirstOrDefault(x => x.Id == c.ParentId) ?? nonRoots.FirstOrDefault(x => x.Id == c.ParentId);
                // A requirement whose ParentId matches no requirement is left out of
                // RequirementsData.
                if (p != null)
                {
                    p.Children.Add(c);
                }
            }

            RequirementsData = roots;

            ISCData = new List<DashboardChartDataPoint>();
            ISCRequirementData = new List<DashboardChartDataPoint>();

            // Sub-criteria whose code starts with "SY", ordered by the default string order of
            // Code rather than by SortComparer. Each one gets a point even when no requirement
            // uses it.
            foreach (var cr in Criteria.Where(c => c.ParentId != null && c.Code.StartsWith("SY")).OrderBy(c => c.Code))
            {
                // Only top-level requirements that list this exact criterion Id count; parent
                // criteria and code prefixes play no part here. A requirement listed under several
                // such criteria gets a row under each.
                var requirements = Requirements.Where(r => r.ParentId == null && r.Criteria.Any(c => c.Id == cr.Id));
                // A null maximum counts as 0, and HandleDivision turns a zero total into 100 for
                // positive scores or 0 otherwise.
                var ISCScore = HandleDivision(requirements.Sum(r => r.Score), requirements.Sum(r => Convert.ToDouble(r.MaximumScore ?? "0"))) * 100;
                var requirementData = new DashboardChartDataPoint() { Id = cr.Id, Code = cr.Code, Score = ISCScore, Name = cr.Name, FilterMapping = new List<string>(), Description = cr.Guidance };
                ISCData.Add(requirementData);

                foreach (var r in requirements)
                {
                    // Children come from ConvertToDashboardChartPoint, which adds their own
                    // children, so each row shows three levels in all.
                    var children = Requirements.Where(rr => rr.ParentId == r.Id).Select(rc => ConvertToDashboardChartPoint(rc)).OrderBy(rr => rr.Code, new SortComparer()).ToList();

                    DashboardChartDataPoint rRow = new DashboardChartDataPoint()
                    {
                        Id = r.Id,
                        Code = r.Code,
                        Score = r.Score,
                        FilterMapping = new List<string>(),
                        Name = r.Name,
                        MaxScore = double.Parse(r.MaximumScore ?? 0.ToString()),
                        Children = children,
                    };

                    rRow.FilterMapping.Add(cr.Code + " - " + cr.Name);
                    ISCRequirementData.Add(rRow);
                }
            }

            SCEData = new List<DashboardChartDataPoint>();
            SCERequirementData = new List<DashboardChartDataPoint>();

            // Same as the block above, for sub-criteria whose code starts with "SCE".
            foreach (var cr in Criteria.Where(c => c.ParentId != null && c.Code.StartsWith("SCE")).OrderBy(c => c.Code))
            {
                var requirements = Requirements.Where(r => r.ParentId == null && r.Criteria.Any(c => c.Id == cr.Id));
                var SCEScore = HandleDivision(requirements.Sum(r => r.Score), requirements.Sum(r => Convert.ToDouble(r.MaximumScore ?? "0"))) * 100;
                var requirementData = new DashboardChartDataPoint() { Id = cr.Id, Code = cr.Code, Score = SCEScore, Name = cr.Name, FilterMapping = new List<string>(), Description = cr.Guidance };
                SCEData.Add(requirementData);

                foreach (var r in requirements)
                {
                    var children = Requirements.Where(rr => rr.ParentId == r.Id).Select(rc => ConvertToDashboardChartPoint(rc)).OrderBy(rr => rr.Code, new SortComparer()).ToList();

                    DashboardChartDataPoint rRow = new DashboardChartDataPoint()
                    {
                        Id = r.Id,
                        Code = r.Code,
                        Score = r.Score,
                        FilterMapping = new List<string>(),
                        Name = r.Name,
                        MaxScore = double.Parse(r.MaximumScore ?? 0.ToString()),
                        Children = children,
                    };

                    rRow.FilterMapping.Add(cr.Code + " - " + cr.Name);
                    SCERequirementData.Add(rRow);
                }
            }
        }

        /// <summary>
        /// Copies one requirement into a chart point, keeping ParentId, and adds its direct
        /// children, sorted by SortComparer, as leaves with empty Children. Grandchildren are not
        /// included.
        /// </summary>
        private DashboardChartDataPoint ConvertToDashboardChartPoint(DashboardDataRequirement rr)
        {
            var point = new DashboardChartDataPoint() { Id = rr.Id, Code = rr.Code, ParentId = rr.ParentId, Score = rr.Score, FilterMapping = new List<string>(), Name = rr.Name };
            point.MaxScore = double.Parse(rr.MaximumScore ?? 0.ToString());
            point.Children = new List<DashboardChartDataPoint>();

            foreach (var c in Requirements.Where(f => f.ParentId == rr.Id).OrderBy(f => f.Code, new SortComparer()))
            {
                point.Children.Add(new DashboardChartDataPoint() { Id = c.Id, Code = c.Code, ParentId = c.ParentId, Score = c.Score, FilterMapping = new List<string>(), Name = c.Name, MaxScore = double.Parse(c.MaximumScore ?? 0.ToString()), Children = new List<DashboardChartDataPoint>() });
            }
            return point;
        }
    }
}
