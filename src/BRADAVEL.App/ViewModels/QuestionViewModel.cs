/*
 * Wraps one questionnaire question for a Xamarin.Forms page. The constructor copies a
 * Model.Question and its context ids into bindable properties and derives flags from the parsed
 * secondary type and global variable. It then picks a CellType from the answer type and prepares
 * that type's editing state: options and picker items, button styles, date and time parts, or
 * table commands. Every edit passes through the Value setter, which compares old and new by their
 * string form, raises ValueChanged and refreshes the yes, no and not-applicable button styles.
 * Table questions keep three parallel row lists that change together and are re-serialized to JSON
 * after each add, copy or remove, while comment and resource state arrives through MessagingCenter
 * messages filtered by question Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BRADAVEL.App.ViewModels
{
    /// <summary>
    /// The shape of the answer held in Value depends on CellType. Boolean uses 1 or 0 and Trinean
    /// uses 1, 0 or -1, held as a string or a short. Multiselect holds the joined option values,
    /// and Select outside a table holds the chosen option's key. Tabular holds a JSON array of
    /// rows, and Date and TimeAndDate hold a DateTime once the constructor has run.
    /// </summary>
    public class QuestionViewModel : BaseQuestionnaireComponentViewModel
    {
        /// <summary>
        /// Backing store of Value. Depending on which path last set it, it holds a string, a short,
        /// a DateTime, a TimeSpan or null.
        /// </summary>
        private object _qValue;
        /// <summary>
        /// Date and time halves edited by separate pickers. Each half's setter recombines them into
        /// Value.
        /// </summary>
        private DateTime _qValueDatePart;
        private TimeSpan _qValueTimePart;

        private bool _isApplicable;
        private bool _isVisible;

        private bool _isNotValid;
        private bool _isReadOnly;
        private bool _hasComments;
        private bool _hasResources;
        private bool _isFlagged;
        private bool _usesCapacityCalculator;
        private bool _hasRequirementResources;

        private int _questionType;

        private int? _resourcesCount;
        private bool _isSupplyChainParameters;
        private bool _isVaccinationSchedule;
        private bool _isStockStatus;

        private string _invalidMessage;
        private string _description;

        /// <summary>
        /// Used only while the constructor runs, to translate the fixed texts and the type
        /// description, and disposed at the end of the constructor.
        /// </summary>
        private readonly TranslateExtension _translate;
        /// <summary>
        /// Resolved in the constructor. Used for the remove-row confirmation and for the question
        /// type alert.
        /// </summary>
        private readonly IPageDialogService _dialogService;

        public ICommand QuestionBoolean { get; }

        public ICommand QuestionTrinean { get; }

        public ICommand ToggleDescription { get; }

        public ICommand ToggleDescriptionRequirements { get; }

        public ICommand ToggleFlags { get; }

        public ICommand ShowSubsection { get; }
        public ICommand GotoRequirementPage { get; protected set; }

        public ICommand OpenCalculator { get; private set; }
        public ICommand AddRowCommand { get; private set; }
        public ICommand EditRowCommand { get; private set; }
        public ICommand CopyRowCommand { get; private set; }
        public ICommand RemoveRowCommand { get; private set; }
        public ICommand ShowTypeDescription { get; private set; }
        public ICommand ViewResources { get; private set; }

        private ObservableCollection<string> _pickerItems;
        private List<string> _columnHeaders;
        private List<int> _invisibleColumnsIndexes;
        private List<List<string>> _rows;
        private bool _tabularCanAdd;
        private bool _tabularCanEdit;
        private bool _tabularCanDelete;
        /// <summary>
        /// These English texts are fallbacks. The constructor replaces each one with its
        /// translation, passing the default in case no translation exists, so the fields are
        /// readonly rather than const.
        /// </summary>
        private readonly string _ok = "Ok";
        private readonly string _warning = "Warning";
        private readonly string _cancel = "Cancel";
        private readonly string _removeRowMessage = "Remove row?";
        /// <summary>
        /// Format string with a {0} slot for Code. Its translation must keep that placeholder.
        /// </summary>
        private readonly string _questionCodePrefix = "Question code: {0}";

        private bool _isNotMerge;
        private bool _isSubQuestion;
        private int _selectedIndex;
        private bool _isEnabled;
        /// <summary>
        /// Set once in the constructor. It is false whenever GlobalVariable could not be parsed or
        /// is not one of the listed tracer values.
        /// </summary>
        public readonly bool IsTracerQuestion;

        public string Id { get; set; }

        public string VersionId { get; set; }

        public string Order { get; set; }

        public QuestionAnswerType CellType { get; set; }

        public string Code { get; set; }
        public string Label { get; set; }

        public Style YesQuestionStyle { get; set; }

        public Style NoQuestionStyle { get; set; }

        public Style NotApplicableQuestionStyle { get; set; }

        /// <summary>
        /// Order "3" with Label "Fridge" gives "3. Fridge".
        /// </summary>
        public string OrderAndLabel => Order + ". " + Label;

        /// <summary>
        /// With the English default, Code "Q12" gives "Question code: Q12".
        /// </summary>
        public string QuestionCodeTitle => string.Format(_questionCodePrefix, Code);
        public string Description
        {
            get => _description;
            set
            {
                // HasGuidance is computed from Description, so its binding must be told separately
                // whenever the text changes.
                SetProperty(ref _description, value);
                RaisePropertyChanged(nameof(HasGuidance));
            }
        }

        public string ApplicabilityFormula { get; set; }
        public string ValidationFormula { get; set; }
        public ObservableCollection<QuestionResourceViewModel> Resources { get; set; }
        /// <summary>
        /// False both when Requirements was never assigned and when it is empty.
        /// </summary>
        public bool HasRequirements => Requirements != null && Requirements.Any();
        public ObservableCollection<RequirementViewModel> Requirements { get; set; }

        /// <summary>
        /// This is the most user friendly list of options
        /// It is key value pair keeping both option code and value
        /// </summary>
        public ObservableCollection<QuestionAnswerOptionViewModel> Options { get; set; }

        /// <summary>
        /// Less user friendly list of options
        /// </summary>
        public ObservableCollection<string> PickerItems
        {
            get => _pickerItems;

            set => SetProperty(ref _pickerItems, value);
        }
        /// <summary>
        /// The getter recounts Resources on every read, and a null Resources yields null. A value
        /// passed to the setter therefore matters only for the change notifications it raises.
        /// </summary>
        public int? ResourcesCount{
            get
            {
                _resourcesCount = Resources?.Count();

                return _resourcesCount;
			}

            set
            {
                // Null, zero and negative values are ignored and raise no notification.
                if (value.HasValue && value > 0)
                {
                    _resourcesCount = value;
                    RaisePropertyChanged(nameof(ResourcesCount));
                    RaisePropertyChanged(nameof(ResourceButtonText));
                }
            }
        }
        public string ResourceButtonText => FontAwesome.FAPaperclip;
        public bool HasGuidance => !string.IsNullOrWhiteSpace(Description);

        public List<string> ColumnHeaders
        {
            get => _columnHeaders;
            set => SetProperty(ref _columnHeaders, value);
        }

        public List<int> InvisibleColumnsIndexes
        {
            get => _invisibleColumnsIndexes;
            set => SetProperty(ref _invisibleColumnsIndexes, value);
        }

        /// <summary>
        /// The tabular methods replace this list with a fresh copy after mutating it. SetProperty
        /// compares by reference, and a list that was only mutated would not raise PropertyChanged.
        /// </summary>
        public List<List<string>> Rows
        {
            get => _rows;
            set => SetProperty(ref _rows, value);
        }
        /// <summary>
        /// Index-aligned with Rows. Every add, copy and remove applies the same change to all three
        /// lists, and the lists are then serialized into CalculatorParameters and CalculatedValue.
        /// </summary>
        public List<List<string>> CalculatorParameterRows { get; set; }
        public List<List<string>> CalculatedValueRows { get; set; }
        /// <summary>
        /// Written just before EditRow or DeleteRow is raised, so handlers read the affected row
        /// index from here.
        /// </summary>
        public int SelectedRow { get; set; }
        public bool TabularCanAdd
        {
            get => _tabularCanAdd;
            set => SetProperty(ref _tabularCanAdd, value);
        }
        public bool TabularCanEdit
        {
            get => _tabularCanEdit;
            set => SetProperty(ref _tabularCanEdit, value);
        }
        public bool TabularCanDelete
        {
            get => _tabularCanDelete;
            set => SetProperty(ref _tabularCanDelete, value);
        }

        /// <summary>
        /// Central entry point for answers. Pickers, option checkboxes, the boolean and trinean
        /// commands, the date parts and the table methods all write here.
        /// </summary>
        public object Value
        {
            get => _qValue;
            set
            {
                // Old and new values are compared through ToString, so replacing the string "1"
                // with the short 1 counts as no change and raises nothing. A null and an empty
                // string differ, because null?.ToString() is null.
                if (value?.ToString() != _qValue?.ToString())
                {
                    _qValue = value;
                    // Raises the Value notification and the ValueChanged event first, then
                    // refreshes IsFromCalculator, which also depends on Value.
                    OnValueChanged();
                    RaisePropertyChanged(nameof(IsFromCalculator));
                    // The button styles follow the stored answer: 1 selects Yes, 0 selects No, -1
                    // selects Not applicable, and a blank value clears all three. Any other value
                    // leaves the styles unchanged but still notifies.
                    if (CellType == QuestionAnswerType.Boolean || CellType == QuestionAnswerType.Trinean)
                    {
                        if (string.IsNullOrWhiteSpace(_qValue?.ToString()))
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        }
                        else if (_qValue?.ToString() == "1")
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        }
                        else if (_qValue?.ToString() == "0")
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                            NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        }
                        else if (_qValue?.ToString() == "-1")
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                        }

                        RaisePropertyChanged(nameof(YesQuestionStyle));
                        RaisePropertyChanged(nameof(NoQuestionStyle));
                        RaisePropertyChanged(nameof(NotApplicableQuestionStyle));
                    }
                    else if (CellType == QuestionAnswerType.Tabular && _qValue == null)
                    {
                        Rows = new List<List<string>>();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the time of day already in Value and replaces only the date.
        /// </summary>
        public DateTime ValueDatePart
        {
            get => _qValueDatePart;
            set
            {
                SetProperty(ref _qValueDatePart, value);

                if (!string.IsNullOrWhiteSpace(Value?.ToString()))
                {
                    // When Value is not yet a DateTime (for example the raw stored string), the
                    // current time of day fills in. With no value at all, Value becomes the picked
                    // date at midnight.
                    var x = Value as DateTime?;
                    var time = !x.HasValue ? DateTime.Now.TimeOfDay : x.Value.TimeOfDay;
                    Value = value.Add(time);
                }
                else
                {
                    Value = value;
                }
            }
        }

        /// <summary>
        /// Keeps the date already in Value and replaces only the time of day.
        /// </summary>
        public TimeSpan ValueTimePart
        {
            get => _qValueTimePart;
            set
            {
                SetProperty(ref _qValueTimePart, value);
                if (!string.IsNullOrWhiteSpace(Value?.ToString()))
                {
                    // This relies on Value already holding a DateTime. The constructor sets
                    // ValueDatePart before ValueTimePart so that this holds on first load.
                    var date = (Value as DateTime?).Value.Date;
                    Value = date.Add(value);
                }
                else
                {
                    // With no answer yet, Value becomes the bare TimeSpan.
                    Value = value;
                }
            }
        }

        public bool ShowDescription { get; set; }
        public bool ShowDescriptionRequirements { get; set; }
        /// <summary>
        /// Labels and questions shown inside a table cell get no footer buttons.
        /// </summary>
        public bool ShowFooterButtons => CellType != QuestionAnswerType.Label && !IsFromTabular;

        public bool IsNotMerge
        {
            get => _isNotMerge;
            set => SetProperty(ref _isNotMerge, value);
        }

        public bool IsApplicable
        {
            get => _isApplicable;
            set
            {
                SetProperty(ref _isApplicable, value);
                // IsApplicableAndVisible is derived from both flags, so each setter announces it
                // as well.
                RaisePropertyChanged(nameof(IsApplicableAndVisible));
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                SetProperty(ref _isVisible, value);
                RaisePropertyChanged(nameof(IsApplicableAndVisible));
            }
        }

        public bool IsApplicableAndVisible => IsApplicable && IsVisible;

        public bool IsNotValid
        {
            get => _isNotValid;
            set => SetProperty(ref _isNotValid, value);
        }

        public bool HasComments
        {
            get => _hasComments;
            set => SetProperty(ref _hasComments, value);
        }

        public bool HasResources
        {
            get => _hasResources;
            set => SetProperty(ref _hasResources, value);
        }
        public bool HasRequirementResources
        {
            get => _hasRequirementResources;
            set => SetProperty(ref _hasRequirementResources, value);
        }
        public bool IsFlagged
        {
            get => _isFlagged;
            set => SetProperty(ref _isFlagged, value);
        }

        public int QuestionType
        {
            get => _questionType;
            set => SetProperty(ref _questionType, value);
        }

        public string QuestionTypeIcon
        {
            get
            {
                // Any other QuestionType value falls back to the interview icon.
                switch (QuestionType)
                {
                    case (int)Model.QuestionType.Interview:
                        return FontAwesome.FACommentingO;
                    case (int) Model.QuestionType.Verification:
                        return FontAwesome.FACheckSquareO;
                    case (int) Model.QuestionType.Observation:
                        return FontAwesome.FAEye;
                    case (int) Model.QuestionType.Calculation:
                        return FontAwesome.FACalculator;
                    default:
                        return FontAwesome.FACommentingO;
                }
            }
        }

        /// <summary>
        /// Set only by the constructor's switch. It stays null for a type outside the four known
        /// ones, and the type alert then shows an empty message.
        /// </summary>
        private string QuestionTypeDescription { get; }

        public bool IsFromTabular { get; set; }

        public bool IsSubQuestion
        {
            get => _isSubQuestion;
            set => SetProperty(ref _isSubQuestion, value);
        }

        public bool IsSupplyChainParameters
        {
            get => _isSupplyChainParameters;
            set => SetProperty(ref _isSupplyChainParameters, value);
        }

        public bool IsVaccinationSchedule
        {
            get => _isVaccinationSchedule;
            set => SetProperty(ref _isVaccinationSchedule, value);
        }

        public bool IsStockStatus
        {
            get => _isStockStatus;
            set => SetProperty(ref _isStockStatus, value);
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetProperty(ref _isReadOnly, value);
        }

        /// <summary>
        /// Lets outside code refresh the Value binding without changing the value.
        /// </summary>
        public void NotifyValueChanged()
        {
            RaisePropertyChanged(nameof(Value));
        }

        public QuestionnaireGlobalVariable? GlobalVariable { get; set; }
        public QuestionSecondaryType? SecondaryType { get; set; }
        public bool IsFromVaccinationScheduleAuto { get; set; }
        public bool IsVaccineIdentifyingField { get; set; }
        public bool IsMinimalVaccineIdentifyingField { get; set; }

        /// <summary>
        /// A null SecondaryType matches nothing in the array, so the result is false.
        /// </summary>
        public bool IsEquipmentIdentifyingField => new QuestionSecondaryType?[]
        {
            QuestionSecondaryType.EquipmentManufacturer, QuestionSecondaryType.EquipmentModel,
            QuestionSecondaryType.EquipmentType
        }.Contains(SecondaryType);
        public string AutofillFormula { get; set; }
        public string InvalidMessage
        {
            get => _invalidMessage;
            set => SetProperty(ref _invalidMessage, value);
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }
        /// <summary>
        /// Free-text and numeric answers are the cell types typed through a keyboard.
        /// </summary>
        public bool IsTypingCell => new[]
        {
            QuestionAnswerType.Text, QuestionAnswerType.Multiline, QuestionAnswerType.RealNumber,
            QuestionAnswerType.WholeNumber
        }.Contains(CellType);
        public List<string> PrecedingQuestions { get; set; }

        public bool UsesCapacityCalculator
        {
            get => _usesCapacityCalculator;
            set => SetProperty(ref _usesCapacityCalculator, value);
        }

        public string CalculatorParameters { get; set; }

        private string _calculatedValue;

        public string CalculatedValue
        {
            get => _calculatedValue;
            set
            {
                SetProperty(ref _calculatedValue, value);
                RaisePropertyChanged(nameof(IsFromCalculator));
            }
        }

        /// <summary>
        /// True only while the answer still equals the calculator's result. CalculatedValue "12"
        /// with Value "12" gives true; once the user types "13", it gives false.
        /// </summary>
        public bool IsFromCalculator => UsesCapacityCalculator
                                        && !string.IsNullOrWhiteSpace(CalculatedValue)
                                        && Value != null
                                        && CalculatedValue == Value.ToString();

        /// <summary>
        /// Notifies about value change.
        /// </summary>
        public event EventHandler ValueChanged;
        /// <summary>
        /// EditRow and DeleteRow are raised after SelectedRow is set. AddRow is raised after the
        /// new row is serialized into Value.
        /// </summary>
        public event EventHandler EditRow;
        public event EventHandler FinishedTyping;
        public event EventHandler AddRow;
        public event EventHandler DeleteRow;

        /// <summary>
        /// Raised only from the Value setter, and only after a real change by string comparison.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            NotifyValueChanged();
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnEditRow()
        {
            EditRow?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnFinishedTyping()
        {
            FinishedTyping?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Public trigger for FinishedTyping, called by views once text entry ends.
        /// </summary>
        public void NotifyFinishedTyping()
        {
            OnFinishedTyping();
        }

        /// <summary>
        /// The order of steps matters. Value is set before CellType is parsed and later reshaped
        /// per type, the option and date handling reads that Value, and the translator is disposed
        /// only after QuestionTypeDescription has been looked up.
        /// </summary>
        public QuestionViewModel(
            Model.Question question,
            string questionnaireId,
            string questionnaireVersionId,
            string sectionId,
            string sectionVersionId,
            string repeatableSectionChildId,
            string applicabilityFormula,
            string value,
            INavigationService navigationService,
            string calculatedValue,
            string calculatorParams,
            bool isApplicable = true,
            bool isNotMerge = true,
            bool isFromTabular = false,
            bool isEnabled = true)
        {
            Id = question.Id;
            Code = question.Code;
            VersionId = question.VersionId;
            QuestionnaireId = questionnaireId;
            QuestionnaireVersionId = questionnaireVersionId;
            SectionId = sectionId;
            SectionVersionId = sectionVersionId;
            RepeatableSectionChildId = repeatableSectionChildId;
            ParentQuestionId = question.ParentId;
            ParentQuestionVersionId = question.ParentVersionId;
            QuestionId = question.Id;
            QuestionVersionId = question.VersionId;
            IsFlagged = question.IsFlagged;
            QuestionType = question.QuestionType;
            UsesCapacityCalculator = question.UsesCapacityCalculator;
            // A non-blank argument takes precedence over the value stored on the question, and
            // likewise for the calculator parameters.
            CalculatedValue = string.IsNullOrWhiteSpace(calculatedValue) ? question.CalculatedValue : calculatedValue;
            CalculatorParameters = string.IsNullOrWhiteSpace(calculatorParams)
                ? question.CalculatorParameters
                : calculatorParams;
            _dialogService = GetNewInstanceOf<IPageDialogService>();

            PrecedingQuestions = new List<string>();
            // Collects the codes of the evolved questions, skipping any whose code equals this
            // question's code, ignoring case.
            var precedingQuestions =
                question.QuestionsEvolved.Where(c => !c.Code.Equals(question.Code, StringComparison.OrdinalIgnoreCase))
                    .ToList();

            foreach (var precedingQuestion in precedingQuestions)
            {
                PrecedingQuestions.Add(precedingQuestion.Code);
            }

            if (!string.IsNullOrWhiteSpace(question.GlobalVariable))
            {
                try
                {
                    // A name missing from the enum throws. The catch only builds an error
                    // attachment text, so GlobalVariable stays null and construction continues.
                    GlobalVariable =
                        (QuestionnaireGlobalVariable) Enum.Parse(typeof(QuestionnaireGlobalVariable),
                            question.GlobalVariable);
                }
                catch (Exception ex)
                {
                    ErrorAttachmentLog.AttachmentWithText("QuestionViewModel",
                        $"Error parsing {question.GlobalVariable} to QuestionnaireGlobalVariable: {ex}");
                }
            }

            if (!string.IsNullOrWhiteSpace(question.SecondaryType))
            {
                try
                {
                    // As with GlobalVariable, a failed parse leaves SecondaryType null instead of
                    // stopping construction.
                    SecondaryType = (QuestionSecondaryType) Enum.Parse(typeof(QuestionSecondaryType), question.SecondaryType);
                }
                catch (Exception ex)
                {
                    ErrorAttachmentLog.AttachmentWithText("QuestionViewModel",
                        $"Error parsing {question.SecondaryType} to QuestionSecondaryType: {ex}");
                }
            }

            // Each of these flags is false when SecondaryType is null. Otherwise it is true only
            // if the type is in that flag's list.
            IsFromVaccinationScheduleAuto = SecondaryType != null && new[]
            {
                QuestionSecondaryType.VaccineDiluentBundled, QuestionSecondaryType.VaccineDiluentSecondaryVolume, QuestionSecondaryType.VaccineDiluentStorageTemperature, QuestionSecondaryType.VaccineDiluentTertiaryVolume, QuestionSecondaryType.VaccineAdministrationRoute, QuestionSecondaryType.VaccineSecondaryVolume, QuestionSecondaryType.VaccineStorageTemperature, QuestionSecondaryType.VaccineTertiaryVolume, QuestionSecondaryType.VaccineMDVPDiscardTime
            }.Contains(SecondaryType.Value);

            IsVaccineIdentifyingField = SecondaryType != null && new[]
            {
                QuestionSecondaryType.VaccineTypeName, QuestionSecondaryType.VaccineManufacturer, QuestionSecondaryType.VaccineCommercialName, QuestionSecondaryType.VaccineDosesPrimaryContainer, QuestionSecondaryType.VaccinePharmaceuticalForm, QuestionSecondaryType.VaccinePresentation
            }.Contains(SecondaryType.Value);

            IsMinimalVaccineIdentifyingField = SecondaryType != null && new[]
            {
                QuestionSecondaryType.VaccineTypeName, QuestionSecondaryType.VaccineManufacturer, QuestionSecondaryType.VaccineCommercialName
            }.Contains(SecondaryType.Value);

            // GetValueOrDefault returns the enum's zero member for a null SecondaryType. The extra
            // null check keeps a missing type from matching that member.
            IsSupplyChainParameters =
                SecondaryType.GetValueOrDefault() == QuestionSecondaryType.SupplyChainParameters &&
                SecondaryType != null;
            IsVaccinationSchedule =
                SecondaryType.GetValueOrDefault() == QuestionSecondaryType.VaccinationSchedule && SecondaryType != null;
            IsStockStatus = SecondaryType.GetValueOrDefault() == QuestionSecondaryType.StockStatus &&
                            SecondaryType != null;
            IsTracerQuestion = GlobalVariable != null && new[]
            {
                QuestionnaireGlobalVariable.AAA_tracer, QuestionnaireGlobalVariable.Freeze_dried_tracer,
                QuestionnaireGlobalVariable.No_Freeze_sensitive_tracer, QuestionnaireGlobalVariable.Freeze_sensitive_tracer, QuestionnaireGlobalVariable.MDVP_tracer, QuestionnaireGlobalVariable.No_MDVP_tracer, QuestionnaireGlobalVariable.Shake_test_tracer, QuestionnaireGlobalVariable.VVM2_tracer, QuestionnaireGlobalVariable.VVM_tracer
            }.Contains(GlobalVariable.Value);

            Label = question.Title;
            Description = question.Guidance;
            // Only null falls back to question.Value; an empty string argument is kept as the
            // answer.
            Value = value ?? question.Value;
            Order = question.Order.ToString();

            ApplicabilityFormula = applicabilityFormula;
            ValidationFormula = question.ValidationFormula;
            AutofillFormula = question.AutofillFormula;
            IsApplicable = isApplicable;
            IsNotMerge = isNotMerge;
            IsFromTabular = isFromTabular;
            IsVisible = question.IsVisible;
            IsEnabled = isEnabled;
            // Each GetTranslation call passes the English default as the fallback text.
            _translate = new TranslateExtension();
            _questionCodePrefix = _translate.GetTranslation("QuestionCodePrefix", _questionCodePrefix);
            _ok = _translate.GetTranslation("OK", _ok);
            _cancel = _translate.GetTranslation("Cancel", _cancel);
            _warning = _translate.GetTranslation("Warning", _warning);
            _removeRowMessage = _translate.GetTranslation("RemoveRowMessage", _removeRowMessage);

            // These messages reach every subscribed question view model, so both handlers first
            // compare the sent question's Id with their own.
            Xamarin.Forms.MessagingCenter.Subscribe<Question>(this, "HasComments", SetHasComments);
            Xamarin.Forms.MessagingCenter.Subscribe<Question>(this, "HasResources", SetHasResources);
            
            HasComments = question.Comment != null && !string.IsNullOrWhiteSpace(question.Comment.Text);
            if (question.Resources?.Count > 0)
            {
                Resources = new ObservableCollection<QuestionResourceViewModel>();
                foreach (var res in question.Resources)
                {
                    Resources.Add(new QuestionResourceViewModel(res));
                }

                HasResources = true;
            }
            // Parsing ignores case. A name that is not in QuestionAnswerType throws out of the
            // constructor, and an empty AnswerType leaves CellType at its default.
            if (!string.IsNullOrEmpty(question.AnswerType))
            {
                CellType = (QuestionAnswerType)Enum.Parse(typeof(QuestionAnswerType), question.AnswerType, true);
            }

            if (CellType == QuestionAnswerType.Multiselect)
            {
                if (question.Options?.Count > 0)
                {
                    // Options are ordered by their Value, and each option inherits this question's
                    // IsNotMerge. The same order decides how checked values are joined later.
                    Options = new ObservableCollection<QuestionAnswerOptionViewModel>(
                        question.Options.OrderBy(o => o.Value).Select(o => new QuestionAnswerOptionViewModel(o) { IsNotMerge = IsNotMerge }));
                }
            }

            if (CellType == QuestionAnswerType.Select)
            {
                if (question.Options?.Count > 0)
                {
                    Options = new ObservableCollection<QuestionAnswerOptionViewModel>(
                        question.Options.OrderBy(o => o.Value).Select(o => new QuestionAnswerOptionViewModel(o) { IsNotMerge = IsNotMerge }));
                    // Outside a table, the stored option value is swapped for the option's key,
                    // which is what the picker shows. Inside a table, the raw value is kept.
                    if (!isFromTabular)
                    {
                        Value = Options.FirstOrDefault(o => o.Value == (string)Value)?.Key;
                    }
                    // The leading blank entry lets index 0 stand for no selection.
                    var pickerItems = new List<string> { " " };
                    foreach (var option in Options.OrderBy(o => o.Value))
                    {
                        pickerItems.Add(option.Key);
                    }

                    PickerItems = new ObservableCollection<string>(pickerItems);

                    // Options with values "a" and "b" and keys "Alpha" and "Beta", stored answer
                    // "b": Value becomes "Beta", PickerItems is [" ", "Alpha", "Beta"] and
                    // SelectedIndex is 2. An unmatched or null Value selects 0.
                    var selectedIndex = PickerItems.IndexOf(Value?.ToString());

                    if (selectedIndex == -1)
                    {
                        selectedIndex = 0;
                    }

                    SelectedIndex = selectedIndex;
                }

            }

            ToggleDescription = new Command(OnToggleDescription);
            ToggleDescriptionRequirements = new Command(OnToggleDescriptionRequirements);
            ToggleFlags = new Command(OnToggleFlags);

            switch (QuestionType)
            {
                case (int) Model.QuestionType.Interview:
                    QuestionTypeDescription = _translate.GetTranslation("QuestionTypeInterviewDescription", "Interview");
                    break;
                case (int)Model.QuestionType.Verification:
                    QuestionTypeDescription =
                        _translate.GetTranslation("QuestionTypeVerificationDescription", "Verification");
                    break;
                case (int)Model.QuestionType.Observation:
                    QuestionTypeDescription = _translate.GetTranslation("QuestionTypeObservationDescription", "Observation");
                    break;
                case (int)Model.QuestionType.Calculation:
                    QuestionTypeDescription = _translate.GetTranslation("QuestionTypeCalculationDescription", "Calculation");
                    break;
            }
            // The alert shows the translated type name fetched earlier, because the translator is
            // disposed before any command can run.
            ShowTypeDescription = new Command(async () => await OnShowTypeDescription());
            ShowSubsection = new DelegateCommand<string>(OnShowSubsection);
            GotoRequirementPage = new Command<RequirementViewModel>(HandleGotoRequirementPage);

            ShowDescription = false;
            ShowDescriptionRequirements = false;
            _navigationService = navigationService;

            // Per-type setup of the display state, reading the Value chosen above.
            switch (CellType)
            {
                case QuestionAnswerType.Boolean:

                    // Boolean only styles Yes and No; any value other than "1" or "0" leaves both
                    // styles unset.
                    if (Value != null && !string.IsNullOrEmpty(Value.ToString()))
                    {
                        if (Value.ToString() == "1")
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        }

                        if (Value.ToString() == "0")
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                        }
                    }
                    else
                    {
                        YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                    }

                    break;
                case QuestionAnswerType.Trinean:
                    if (Value != null && !string.IsNullOrEmpty(Value.ToString()))
                    {
                        // Trinean parses the value as an int, so "1", "0" and "-1" pick the
                        // selected button.
                        if (int.Parse(Value.ToString()) == 1)
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        }

                        if (int.Parse(Value.ToString()) == 0)
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                            NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        }

                        if (int.Parse(Value.ToString()) == -1)
                        {
                            YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                            NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                        }
                    }
                    else
                    {
                        YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                    }

                    break;
                case QuestionAnswerType.Multiselect:
                    // Every option is unchecked first, then each saved entry checks the options it
                    // matches. Outside a table entries are split on '|' and matched by value;
                    // inside a table they are split on ';' and matched by value or key. For
                    // example, "2|5" checks the options whose values are "2" and "5".
                    if (!string.IsNullOrWhiteSpace(Value?.ToString()))
                    {
                        for (var i = 0; i < question.Options.Count; i++)
                        {
                            Options[i].Checked = false;
                        }

                        var options = Value.ToString().Split(isFromTabular ? ';' : '|');
                        foreach (var option in options)
                        {
                            Options.Where(o => o.Value == option || isFromTabular && o.Key == option)
                                .ForEach(o => { o.Checked = true; });
                        }
                    }

                    // Handlers are attached only after the saved answer has been restored.
                    // Restoring the checks therefore cannot pass through OnOptionCheckedChanged
                    // and rewrite Value.
                    if (CellType == QuestionAnswerType.Multiselect)
                    {
                        foreach (var o in Options)
                        {
                            o.CheckedChanged += OnOptionCheckedChanged;
                        }
                    }

                    break;
                // Stored dates use the compact invariant format yyyyMMddTHHmmss, read as UTC. A
                // blank value starts from the current local date and time.
                case QuestionAnswerType.Date:
                case QuestionAnswerType.TimeAndDate:
                    var provider = CultureInfo.InvariantCulture;
                    const string dateWithTimeFormat = "yyyyMMddTHHmmss";
                    var date = DateTime.Now;
                    if (!string.IsNullOrWhiteSpace((string)Value))
                    {
                        var imd = DateTime.TryParseExact(Value.ToString(), dateWithTimeFormat, provider, DateTimeStyles.AssumeUniversal, out date);
                    }
                    // The date part must be set before the time part. The date setter turns Value
                    // into a DateTime, which the time setter then needs.
                    ValueDatePart = date.Date;
                    ValueTimePart = date.TimeOfDay;
                    // A Date question drops the time of day, so its answer is midnight of the
                    // chosen day.
                    if (CellType == QuestionAnswerType.Date)
                    {
                        Value = date.Date;
                    }

                    break;
                case QuestionAnswerType.Autocomplete:
                    // Autocomplete starts with an empty picker list, which the constructor does
                    // not fill.
                    PickerItems = new ObservableCollection<string>();
                    break;
                case QuestionAnswerType.Text:
                    break;
                case QuestionAnswerType.Multiline:
                    break;
            }

            // Tapping the button that is already selected clears the answer, comparing
            // case-insensitively. Tapping the other one stores its key ("1" or "0") and restyles
            // both buttons.
            QuestionBoolean = new Command<string>((string key) =>
            {
                if (Value?.ToString().ToLower() == key.ToString().ToLower())
                {
                    YesQuestionStyle = NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                    Value = null;
                }
                else
                {
                    Value = key;
                    if (key == "1")
                    {
                        YesQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                        NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                    }

                    if (key == "0")
                    {
                        YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NoQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                    }
                }

                RaisePropertyChanged(nameof(YesQuestionStyle));
                RaisePropertyChanged(nameof(NoQuestionStyle));
            });

            // Same toggle rule with three states. The short key is compared with Value through
            // ToString, so a stored "-1" matches key -1, and a new answer is stored as a short.
            QuestionTrinean = new Command<short>((short key) =>
            {
                if (Value?.ToString() == key.ToString())
                {
                    NoQuestionStyle = NotApplicableQuestionStyle = YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                    Value = null;
                }
                else
                {
                    Value = key;
                    if (key == 1)
                    {
                        YesQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                        NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                    }

                    if (key == 0)
                    {
                        YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NoQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                        NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
					}

                    if (key == -1)
                    {
                        YesQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NoQuestionStyle = Application.Current.Resources["booleanButtonQuestion"] as Style;
                        NotApplicableQuestionStyle = Application.Current.Resources["booleanButtonQuestionSelected"] as Style;
                    }
                }

                RaisePropertyChanged(nameof(YesQuestionStyle));
                RaisePropertyChanged(nameof(NoQuestionStyle));
                RaisePropertyChanged(nameof(NotApplicableQuestionStyle));
            });

            // Row commands exist only for tabular questions and stay null for every other type.
            if (CellType == QuestionAnswerType.Tabular)
            {
                EditRowCommand = new Command<int>((i) =>
                {
                    SelectedRow = i;
                    OnEditRow();
                });
                RemoveRowCommand = new Command<int>(OnRemoveRow);
                AddRowCommand = new Command(OnAddRow);
                CopyRowCommand = new Command<int>(OnCopyRow);
            }
            // The calculator and resource commands are created for every question type.
            OpenCalculator = new Command(OnOpenCalculator);
            ViewResources = new Command(OnViewResources);

            // After this point no translation lookups are possible, so any text needed later must
            // already be fetched.
            _translate.Dispose();
        }

        /// <summary>
        /// Rebuilds the answer from the checked options in display order: keys joined with ';'
        /// inside a table, values joined with '|' elsewhere.
        /// </summary>
        private void OnOptionCheckedChanged(object sender, EventArgs args)
        {
            // Rebuilds the answer in the option order set in the constructor. Checked options with
            // values "1" and "3" and keys "A" and "C" give "1|3" outside a table and "A;C" inside
            // one. Value is written only when the text differs.
            var newValue = string.Join(IsFromTabular ? ";" : "|", Options.Where(p => p.Checked).Select(p => IsFromTabular ? p.Key : p.Value).ToArray());
            if (newValue != Value?.ToString())
            {
                Value = newValue;
            }
        }

        /// <summary>
        /// Acts only while at most one option is checked, and always joins with '|', using keys in
        /// a table and values elsewhere.
        /// </summary>
        private void OnSingleOptionCheckedChanged(object sender, EventArgs args)
        {
            if (Options.Count(o => o.Checked) <= 1)
            {
                var newValue = string.Join("|", Options.Where(p => p.Checked).Select(p => IsFromTabular ? p.Key : p.Value).ToArray());
                if (newValue != Value?.ToString())
                {
                    Value = newValue;
                }
            }
            
        }

        /// <summary>
        /// The comment counts only if it has non-blank text.
        /// </summary>
        private void SetHasComments(Question q)
        {
            if (q.Id == Id)
            {
                HasComments = q.Comment != null && !string.IsNullOrWhiteSpace(q.Comment.Text);
            }
        }

        /// <summary>
        /// Rebuilds Resources from the message's question, then updates the count and the paperclip
        /// state. HasResources becomes false when the list is empty.
        /// </summary>
        private void SetHasResources(Question q)
        {
            if (q.Id == Id)
            {
                Resources = new ObservableCollection<QuestionResourceViewModel>();
                foreach (var res in q.Resources)
                {
                    Resources.Add(new QuestionResourceViewModel(res));
                }
                ResourcesCount = Resources.Count();
                HasResources = ResourcesCount > 0;
            }
        }

        /// <summary>
        /// Removes one table row after confirmation and keeps the three row lists aligned.
        /// </summary>
        private async void OnRemoveRow(int index)
        {
            // A row whose cells are all blank is removed without asking. Otherwise the user must
            // confirm in the warning dialog.
            var removeRow = Rows[index].All(r => string.IsNullOrWhiteSpace(r));
            if (!removeRow)
            {
                removeRow = await _dialogService.DisplayAlertAsync(_warning, _removeRowMessage, _ok, _cancel);
            }

            if (removeRow)
            {
                // The same index is removed from all three lists so that cells, calculated values
                // and parameters stay aligned.
                Rows.RemoveAt(index);
                CalculatedValueRows.RemoveAt(index);
                CalculatorParameterRows.RemoveAt(index);
                // A fresh list reference makes SetProperty raise the change for Rows.
                Rows = new List<List<string>>(Rows);
                // After removing index 1 from [["a","b"],["",""]], Value becomes [["a","b"]] in
                // JSON.
                Value = JsonConvert.SerializeObject(Rows);
                CalculatedValue = JsonConvert.SerializeObject(CalculatedValueRows);
                CalculatorParameters = JsonConvert.SerializeObject(CalculatorParameterRows);
                // SelectedRow and DeleteRow are set and raised only for a row that is removed.
                SelectedRow = index;
                DeleteRow?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Appends an empty row to the table and to both calculator lists, then serializes all
        /// three.
        /// </summary>
        private void OnAddRow()
        {
            var row = new List<string>();
            var calculatedRow = new List<string>();
            var parametersRow = new List<string>();
            // Each new row gets one empty cell per column header, so a three-column table adds
            // ["","",""].
            for (var i = 0; i < _columnHeaders.Count; i++)
            {
                row.Add(string.Empty);
                calculatedRow.Add(string.Empty);
                parametersRow.Add(string.Empty);
            }

            // A blank answer means no table yet, so all three lists start over with just the new
            // row. Otherwise the row is appended to the existing lists.
            if (string.IsNullOrWhiteSpace(Value?.ToString()))
            {
                Rows = new List<List<string>> {row};
                CalculatedValueRows = new List<List<string>> {calculatedRow};
                CalculatorParameterRows = new List<List<string>> {parametersRow};
            }
            else
            {
                Rows.Add(row);
                // Only Rows needs a fresh reference for notification; the two calculator lists are
                // plain properties.
                Rows = new List<List<string>>(Rows);
                CalculatedValueRows.Add(calculatedRow);
                CalculatorParameterRows.Add(parametersRow);
            }
            Value = JsonConvert.SerializeObject(Rows);
            CalculatedValue = JsonConvert.SerializeObject(CalculatedValueRows);
            CalculatorParameters = JsonConvert.SerializeObject(CalculatorParameterRows);

            AddRow?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Duplicates a row and its calculator data, then serializes all three lists. No row event
        /// is raised.
        /// </summary>
        private void OnCopyRow(int index)
        {
            var copyRow = new List<string>(Rows[index]);
            // The copy is inserted at the same index, so it lands just before the original.
            // Copying row 1 of [A, B, C] gives [A, B, B, C], and both B rows are separate lists.
            Rows.Insert(index, copyRow);
            Rows = new List<List<string>>(Rows); 
            List<string> copyCalculationRow = new List<string>(CalculatedValueRows[index]);
            CalculatedValueRows.Insert(index, copyCalculationRow);
            List<string> copyParameterRow = new List<string>(CalculatorParameterRows[index]);
            CalculatorParameterRows.Insert(index, copyParameterRow);
            Value = JsonConvert.SerializeObject(Rows);
            CalculatedValue = JsonConvert.SerializeObject(CalculatedValueRows);
            CalculatorParameters = JsonConvert.SerializeObject(CalculatorParameterRows);
        }

        /// <summary>
        /// Opens the requirement page for the tapped requirement, identified by questionnaire and
        /// requirement ids and versions.
        /// </summary>
        private async void HandleGotoRequirementPage(RequirementViewModel r)
        {
            await _navigationService.NavigateAsync(new Uri("/QuestionRequirementPage/", UriKind.Relative),
                new NavigationParameters
                {
                    { "qid", QuestionnaireId },
                    { "qvid", QuestionnaireVersionId },
                    { "rid", r.Id },
                    { "rvid", r.VersionId },
                });
        }

        private async void OnOpenCalculator()
        {
            // Passes this question's Id and its serialized parameters so the calculator page can
            // restore its inputs.
            await _navigationService.NavigateAsync(new Uri("/CapacityCalculator/", UriKind.Relative),
                new NavigationParameters
                {
                    { "qtid", Id},
                    { "serializedParameters", CalculatorParameters }
                });
        }

        private async void OnViewResources()
        {
            // Without requirement resources the command does nothing.
            if (HasRequirementResources)
            {
                await _navigationService.NavigateAsync(new Uri("/QuestionRequirementResourcesPage/", UriKind.Relative),
                                new NavigationParameters
                                {
                                    { "qid", QuestionnaireId },
                                    { "qtnid", Id }
                                });
            }
        }

        /// <summary>
        /// Opening the guidance closes the requirements panel, so at most one is shown. Closing it
        /// leaves the other panel as it is. Both flags are auto-properties, so the changes are
        /// raised by hand.
        /// </summary>
        private void OnToggleDescription()
        {
            ShowDescription = !ShowDescription;
            RaisePropertyChanged(nameof(ShowDescription));
            if (ShowDescription)
            {
                ShowDescriptionRequirements = !ShowDescription;
                RaisePropertyChanged(nameof(ShowDescriptionRequirements));
            }
        }

        /// <summary>
        /// Mirror of OnToggleDescription: opening requirements closes the guidance panel.
        /// </summary>
        private void OnToggleDescriptionRequirements()
        {
            ShowDescriptionRequirements = !ShowDescriptionRequirements;
            RaisePropertyChanged(nameof(ShowDescriptionRequirements));
            if (ShowDescriptionRequirements)
            {
                ShowDescription = !ShowDescriptionRequirements;
                RaisePropertyChanged(nameof(ShowDescription));
            }
        }

        private async void OnShowSubsection(string path)
        {
            // Adds this question's Order as "qtnnbr" to the base NavigationParameters before
            // navigating to the given relative path.
            var navParameters = NavigationParameters;
            navParameters.Add("qtnnbr", Order);
            await _navigationService.NavigateAsync(new Uri($"/{path}", UriKind.Relative), navParameters)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The flag flips and is announced at once. Saving it happens on a background task, and
        /// this method does not wait for the save before returning.
        /// </summary>
        private async void OnToggleFlags(object obj)
        {
            IsFlagged = !IsFlagged;
            RaisePropertyChanged(nameof(IsFlagged));
            await Task.Run(() =>
            {
                // Finds the question by both Id and VersionId in this question's section (copies
                // of a repeatable section share question ids).
                var section = GetNewInstanceOf<IQuestionnaireRepository>().Get(QuestionnaireId, QuestionnaireVersionId).Sections
                    .FirstOrDefault(e => e.Id == SectionId && e.VersionId == SectionVersionId && e.RepeatableSectionChildId == RepeatableSectionChildId);
                // The lookup happens inside the same task as the write, because Realm objects are
                // tied to the thread that loaded them.
                var question = section.Questions.FirstOrDefault(e => e.Id == Id && e.VersionId == VersionId);
                // Realm only accepts changes to a managed object inside a Write transaction.
                question.Realm.Write(() =>
                {
                    question.IsFlagged = IsFlagged;
                });
            });
        }
        /// <summary>
        /// Shows the translated name of the question type, for example "Observation", with an empty
        /// title and a single OK button.
        /// </summary>
        private async Task OnShowTypeDescription()
        {
            await _dialogService.DisplayAlertAsync("", QuestionTypeDescription, _ok);
        }
    }
}
