using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Describes what type is the value of an answer for the purpose of
    /// shown/hidden questions (conditionals) and global variables.<br/>
    /// This list is closed and may not be modified as the questionnaires
    /// are architectured around it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum QuestionAnswerType
    {
        /// <summary>
        /// StringEnumConverter writes member names, so renaming a member breaks saved answers,
        /// while reordering leaves the JSON unchanged.
        /// </summary>
        Text,
        Multiline,
        Boolean,
        Trinean,
        WholeNumber,
        RealNumber,
        Select,
        Multiselect,
        Tabular,
        Label,
        Date,
        TimeAndDate,
        DynamicPicker,
        Autocomplete,
        Phone,
        Email
    }
}
