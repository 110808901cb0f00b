/*
 * Holds the level, assessment and country values of a download filter; all three are set once in
 * the constructor and then read-only.
 */
namespace BRADAVEL.App.ViewModels {
    internal class DownloadApplyFilterCommandArgs {
        public DownloadApplyFilterCommandArgs(string level, string assessment, string country) {
            Level = level;
            Assessment = assessment;
            Country = country;
        }

        public string Level { get; }
        public string Assessment { get; }
        public string Country { get; }
    }
}
