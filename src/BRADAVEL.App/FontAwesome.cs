/*
 * Each constant is a one-character string. It shows as the named icon only in a label or button
 * whose font family is set to the icon font; in any other font it shows as that font's glyph for
 * the character, if it has one. The constants are compile-time values, so XAML can reference them
 * with x:Static, and code can assign them to Text.
 */
namespace BRADAVEL.App
{
    /// <summary>
    /// Glyphs of the Font Awesome 4 icon font, for labels and buttons that use that font.
    /// </summary>
    public static class FontAwesome
    {
        public const string FAAngleDown = "\uf107";
        public const string FABarChart = "\uf080";
        public const string FABook = "\uf02d";
        public const string FACalculator = "\uf1ec";
        public const string FACheckCircle = "\uf058";
        public const string FACheckSquareO = "\uf046";
        public const string FAChevronDown = "\uf078";
        public const string FAChevronRight = "\uf054";
        /// <summary>
        /// FACircle and FACircleO are the pair SelectedSectionConverter returns for the selected
        /// and the unselected side menu entries.
        /// </summary>
        public const string FACircle = "\uf111";
        public const string FACircleO = "\uf10c";
        public const string FAClipboard = "\uf0ea";
        public const string FACloud = "\uf0c2";
        public const string FACog = "\uf013";
        public const string FACogs = "\uf085";
        public const string FAComment = "\uf075";
        public const string FACommentingO = "\uf27b";
        public const string FACrosshairs = "\uf05b";
        public const string FADownload = "\uf019";
        public const string FAExclamationTriangle = "\uf071";
        public const string FAExternalLink = "\uf08e";
        public const string FAEye = "\uf06e";
        public const string FAFile = "\uf15b";
        public const string FAFileO = "\uf016";
        public const string FAFlag = "\uf024";
        public const string FAFlagO = "\uf11d";
        public const string FAGraduationCap = "\uf19d";
        public const string FAHome = "\uf015";
        public const string FAInfo = "\uf129";
        public const string FAInfoCircle = "\uf05a";
        public const string FAListUl = "\uf0ca";
        public const string FAPaperclip = "\uf0c6";
        public const string FAPlus = "\uf067";
        public const string FAQuestionCircle = "\uf059";
        public const string FASearch = "\uf002";
        public const string FAStar = "\uf005";
        public const string FAStickyNoteO = "\uf24a";
        public const string FATrashO = "\uf014";
    }
}
