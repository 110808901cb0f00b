/*
 * Turns one question and its section into a single summary line for a requirement's question list.
 * Init fills every field. It derives a readable answer from the stored value, the tabular and
 * applicability flags, the options and the answer type, and an origin tag from the two formula
 * flags. Each text setter raises CodeTitleScore so the summary line follows any change.
 */
using System;
using System.Globalization;
using System.Linq;
using Prism.Mvvm;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.ViewModels {
    public class RequirementQuestionViewModel : BindableBase {
        public string CodeTitleScore {
            // For example "S1 - Q3 [a] - Title - Yes"; a null part adds nothing but leaves its
            // separators.
            get => SectionTitle + " - " + Code +" "+ Origin + " - " + Title + " - " + Answer;
        }

        public string Id { get;  private set; }
        public string VersionId {  get; private set; }
        private string _origin;
        private bool _isFromApplicability;
        private bool _isFromScore;
        private string _answer;
        private string _code;
        private string _title;
        private string _sectionTitle;

        /// <summary>
        /// Returns a translation key. The combined case is checked first, so a question in both
        /// formulas gets the combined key rather than the applicability-only one.
        /// </summary>
        private string _questionOrigin {
            get {
                if (IsFromApplicability && IsFromScore) {
                    return "RequirementQuestionOriginApplicabilityAndScore";
                }

                if (IsFromApplicability) {
                    return "RequirementQuestionOriginApplicability";
                }
                
                if (IsFromScore) {
                    return "RequirementQuestionOriginScore";
                }

                return string.Empty;
            } 
        }
        
        public string Origin {
            get => _origin;
            set {
                SetProperty(ref _origin, value);
                RaisePropertyChanged(nameof(CodeTitleScore));
            }
        }

        /// <summary>
        /// The flag setters don't raise CodeTitleScore or update Origin; Origin is derived from the
        /// flags only at the end of Init.
        /// </summary>
        public bool IsFromApplicability {
            get => _isFromApplicability;
            set => SetProperty(ref _isFromApplicability, value);
        }

        public bool IsFromScore {
            get => _isFromScore;
            set => SetProperty(ref _isFromScore, value);
        }

        public int Order { get; set; }
        public string Answer {
            get => _answer;
            set {
                SetProperty(ref _answer, value);
                RaisePropertyChanged(nameof(CodeTitleScore));
            }
        }

        public string Code {
            get => _code;
            set {
                SetProperty(ref _code, value);
                RaisePropertyChanged(nameof(CodeTitleScore));
            }
        }

        public string Title {
            get => _title;
            set {
                SetProperty(ref _title, value);
                RaisePropertyChanged(nameof(CodeTitleScore));
            }
        }

        public string SectionTitle {
            get => _sectionTitle;
            set {
                SetProperty(ref _sectionTitle, value);
                RaisePropertyChanged(nameof(CodeTitleScore));
            }
        }
        
        public string SectionId { get; set;  }
        public string SectionVersionId { get; set;  }
        public string ParentSectionId { get; set;  }
        public string ParentSectionVersionId { get; set;  }
        

        public RequirementQuestionViewModel(Question model, QuestionnaireSection section, bool isFromApplicability, bool isFromScore) {
            Init(model,section, isFromApplicability, isFromScore);
        }

        public void Init(Question model, QuestionnaireSection section,  bool isFromApplicability, bool isFromScore) {
            Id = model.Id;
            VersionId = model.VersionId;
            Code = model.Code;
            Title = model.Title;
            Order = model.Order;
            IsFromApplicability = isFromApplicability;
            IsFromScore = isFromScore;
            // The summary shows the section's Code under the name SectionTitle.
            SectionTitle = section.Code;
            SectionId = section.Id;
            SectionVersionId = section.VersionId;
            ParentSectionId = section.ParentId;
            ParentSectionVersionId = section.ParentVersionId;
            var _translate = new TranslateExtension();
            // The value branch applies only to a non-blank value on a question that is not from a
            // tabular section.
            if (!string.IsNullOrWhiteSpace(model.Value) && !model.IsFromTabular) {
                // With options, Value holds option values separated by '|' and Answer joins the
                // matching options' keys in option-list order. Value "2|5" with options A=1, B=2,
                // C=5 gives "B,C"; if no value matches, Answer is empty.
                if (model.Options.Count > 0) {
                    string[] checkedOpts = model.Value.Split('|');
                    Answer = string.Join(",",
                        model.Options.Where(o => checkedOpts.Contains(o.Value)).Select(o => o.Key));
                } else if (model.AnswerType == ((int) AnswerTypeEnum.OPTION).ToString() || model.AnswerType == ((int) AnswerTypeEnum.OPTION_NUMBER_NUMBER).ToString()) {
                    // Any value other than "1", "0" or "-1" leaves Answer unset.
                    switch (model.Value) {
                        case "1":
                            Answer = _translate.GetTranslation("Yes", "Yes");
                            break;
                        case "0":
                            Answer = _translate.GetTranslation("No", "No");
                            break;
                        case "-1":
                            Answer = _translate.GetTranslation("NotApplicable", "N/A");
                            break;
                        default:
                            break;
                    }
                } else if (model.AnswerType == ((int) AnswerTypeEnum.NUMBER).ToString() ||
                           model.AnswerType == ((int) AnswerTypeEnum.NUMBER_2DP).ToString()) {
                    // Only a value in the yyyyMMddTHHmmss form parses; it is read as UTC and shown
                    // in local time. ToUpper lets a lowercase 't' separator match. Any other value
                    // leaves Answer unset.
                    if (DateTime.TryParseExact(model.Value?.ToUpper(), "yyyyMMddTHHmmss",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal, out DateTime date))
                    {
                        Answer = date.ToLocalTime().ToString();
                    }
                } else {
                    Answer = model.Value;
                }
            } else if (model.IsFromTabular) {
                Answer = _translate.GetTranslation("QuestionIsFromTabularViewSection",
                    "View section to see the answers");
            } else if (!model.IsApplicable) {
                Answer = _translate.GetTranslation("NotApplicable", "N/A");
            } else {
                Answer = _translate.GetTranslation("NotAnswered", "Not answered");
            }

            // With neither flag set, Origin stays unset and the summary has an empty slot between
            // code and title.
            if (!string.IsNullOrWhiteSpace(_questionOrigin)) {
                // Maps the key to "[a]", "[a,s]" or "[s]", the same tags explained by the legend
                // texts on the requirement page, and passes it with the key to the translation.
                var abbreviationOrigin = _questionOrigin == "RequirementQuestionOriginApplicability" ? "[a]" :
                    _questionOrigin == "RequirementQuestionOriginApplicabilityAndScore" ? "[a,s]" :
                    _questionOrigin == "RequirementQuestionOriginScore" ? "[s]" : "";
                Origin = _translate.GetTranslation(_questionOrigin, abbreviationOrigin);
            }
        }
    }
}
