/*
 * Describes one dashboard chart entry: a Score measured against MaxScore, a Xamarin.Forms Color,
 * and nesting through Children and ParentId; the class never creates either list, so both start
 * null.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace BRADAVEL.App.Model
{
    public class DashboardChartDataPoint
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public double Score { get; set; }
        public double MaxScore { get; set; }
        public bool IsSubEntity { get; set; }
        public List<string> FilterMapping { get; set; }
        public List<DashboardChartDataPoint> Children { get; set; }
        public Color Color { get; set; }
    }
}
