/*
 * Drives a search page over one vaccine catalogue and three equipment catalogues. A type menu
 * picks which catalogue is shown, chains of picker filters narrow the option lists and fill a
 * results table, and tapping a row opens a detail page for the chosen record. The menu labels set
 * in the constructor act as shared keys: every dispatch compares PqsType against them, so the menu
 * items and the comparisons must come from the same translated strings. Vaccine filter setters run
 * a recursive cascade that rebuilds each later option list before refreshing results, while
 * equipment setters refresh results first and then narrow the code, model and type lists. Each
 * table keeps a row list and a parallel id list, and the tap handler relies on their positions
 * matching.
 */
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BRADAVEL.App.Data;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class PqsFinderPageViewModel : BasePageViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IVaccinesRepository _vaccinesRepo;
        private readonly IColdChainEquipmentE003Repository _cce3Repo;
        private readonly IColdChainEquipmentE004Repository _cce4Repo;
        private readonly IColdChainEquipmentE005Repository _cce5Repo;
        private readonly TranslateExtension _translate;

        // Menus
        private readonly string _vaccine = "Vaccine";
        /// <summary>
        /// These labels double as identity keys. PqsTypes holds these exact strings and every
        /// branch on PqsType compares against them, so once the constructor swaps in translations,
        /// the comparisons still match what the picker offers.
        /// </summary>
        private readonly string _cce3 = "E003: Refrigerators and freezers";
        private readonly string _cce4 = "E004: Cold boxes and vaccine carriers";
        private readonly string _cce5 = "E005: Coolant-packs";

        public PqsFinderPageViewModel(IVaccinesRepository vaccinesRepo,
                                      IColdChainEquipmentE003Repository cce3Repo,
                                      IColdChainEquipmentE004Repository cce4Repo,
                                      IColdChainEquipmentE005Repository cce5Repo,
                                      INavigationService navigationService)
        {
            _vaccinesRepo = vaccinesRepo;
            _cce3Repo = cce3Repo;
            _cce4Repo = cce4Repo;
            _cce5Repo = cce5Repo;
            _translate = new TranslateExtension();
            // Readonly fields can still be reassigned inside the constructor. Each English literal
            // is passed as the second argument and the returned text becomes the label. This must
            // happen before InitializeLists so the menu is built from the final strings.
            _vaccine = _translate.GetTranslation("Vaccine", _vaccine);
            _cce3 = _translate.GetTranslation("CCEquipment3", _cce3);
            _cce4 = _translate.GetTranslation("CCEquipment4", _cce4);
            _cce5 = _translate.GetTranslation("CCEquipment5", _cce5);

            _navigationService = navigationService;

            // Builds every option list and creates both TableViewModel instances. OnTypeChanged
            // writes CceTableViewModel.Title and Rows, so a PqsType change before this point would
            // hit a null table.
            InitializeLists();
        }

        // Menu
        private string _pqsType;
        /// <summary>
        /// Filled once in InitializeLists and never rebuilt. Its first entry is a single space,
        /// which means no catalogue is chosen.
        /// </summary>
        public IList<string> PqsTypes { get; set; }
        public string PqsType
        {
            get => _pqsType;
            set
            {
                // The inequality guard means re-selecting the current type does not rerun
                // OnTypeChanged, so equipment option lists and table rows stay as they are.
                // OnNavigatedTo is the path that forces a rerun.
                if (value != _pqsType)
                {
                    SetProperty(ref _pqsType, value);
                    OnTypeChanged();
                }
            }
        }

        // Vaccines
        private IList<string> _vaccineTypes;
        public IList<string> VaccineTypes
        {
            get => _vaccineTypes;
            set => SetProperty(ref _vaccineTypes, value);
        }

        private IList<string> _vaccineManufacturers;
        public IList<string> VaccineManufacturers
        {
            get => _vaccineManufacturers;
            set => SetProperty(ref _vaccineManufacturers, value);
        }

        private IList<string> _vaccineCommercialNames;
        public IList<string> VaccineCommercialNames
        {
            get => _vaccineCommercialNames;
            set => SetProperty(ref _vaccineCommercialNames, value);
        }

        private IList<string> _vaccineFormulations;
        public IList<string> VaccineFormulations
        {
            get => _vaccineFormulations;
            set => SetProperty(ref _vaccineFormulations, value);
        }

        private IList<string> _vaccinePresentations;
        public IList<string> VaccinePresentations
        {
            get => _vaccinePresentations;
            set => SetProperty(ref _vaccinePresentations, value);
        }

        private IList<string> _vaccineDoses;
        public IList<string> VaccineDoses
        {
            get => _vaccineDoses;
            set => SetProperty(ref _vaccineDoses, value);
        }

        private string _vaccineType;
        /// <summary>
        /// Unlike PqsType, the vaccine setters have no equality guard. Every assignment, even of
        /// the same value, rebuilds the later option lists and the results.
        /// </summary>
        public string VaccineType
        {
            get => _vaccineType;
            set
            {
                SetProperty(ref _vaccineType, value);
                // The property name tells OnVaccineFilterChanged where the cascade starts; only
                // the lists after this level are rebuilt.
                OnVaccineFilterChanged(nameof(VaccineType));
            }
        }

        private string _vaccineManufacturer;
        public string VaccineManufacturer
        {
            get => _vaccineManufacturer;
            set
            {
                SetProperty(ref _vaccineManufacturer, value);
                OnVaccineFilterChanged(nameof(VaccineManufacturer));
            }
        }

        private string _vaccineCommercialName;
        public string VaccineCommercialName
        {
            get => _vaccineCommercialName;
            set
            {
                SetProperty(ref _vaccineCommercialName, value);
                OnVaccineFilterChanged(nameof(VaccineCommercialName));
            }
        }

        private string _vaccineFormulation;
        public string VaccineFormulation
        {
            get => _vaccineFormulation;
            set
            {
                SetProperty(ref _vaccineFormulation, value);
                OnVaccineFilterChanged(nameof(VaccineFormulation));
            }
        }

        private string _vaccinePresentation;
        public string VaccinePresentation
        {
            get => _vaccinePresentation;
            set
            {
                SetProperty(ref _vaccinePresentation, value);
                OnVaccineFilterChanged(nameof(VaccinePresentation));
            }
        }

        private string _vaccineDose;
        public string VaccineDose
        {
            get => _vaccineDose;
            set
            {
                SetProperty(ref _vaccineDose, value);
                // Dose is the last level, so this call matches no cascade branch and only
                // refreshes the results table.
                OnVaccineFilterChanged(nameof(VaccineDose));
            }
        }

        /// <summary>
        /// Created in PrepareVaccinesTable. Rows and RowsIds are replaced as a whole on each
        /// refresh and stay index-aligned for row taps.
        /// </summary>
        public TableViewModel VaccinesTableViewModel { get; set; }

        // Equipment
        private IList<string> _eqManufacturers;
        public IList<string> EquipmentManufacturers
        {
            get => _eqManufacturers;
            set => SetProperty(ref _eqManufacturers, value);
        }

        /// <summary>
        /// Replaced by the PrepareCCE*Filters methods on a type change, and narrowed again when the
        /// manufacturer or model changes.
        /// </summary>
        private IList<string> _pqsCodes;
        public IList<string> PqsCodes
        {
            get => _pqsCodes;
            set => SetProperty(ref _pqsCodes, value);
        }

        private IList<string> _eqModels;
        public IList<string> EquipmentModels
        {
            get => _eqModels;
            set => SetProperty(ref _eqModels, value);
        }

        private IList<string> _eqTypes;
        /// <summary>
        /// Only E003 uses this list. PrepareCCE4Filters and PrepareCCE5Filters build no type list,
        /// and PopulateCCE4 and PopulateCCE5 ignore CCE3Type.
        /// </summary>
        public IList<string> CCE3Types
        {
            get => _eqTypes;
            set => SetProperty(ref _eqTypes, value);
        }

        private string _equipmentManufacturer;
        public string EquipmentManufacturer
        {
            get => _equipmentManufacturer;
            set
            {
                // Results are rebuilt with the new manufacturer before the option lists are
                // narrowed, so the table uses the code, model and type selections as they stand.
                SetProperty(ref _equipmentManufacturer, value);
                PopulateCCEResults();
                OnEquipmentManufacturerChanged();
            }
        }

        private string _pqsCode;
        public string PqsCode
        {
            get => _pqsCode;
            set
            {
                // Choosing a code only refreshes the table; it narrows no other list.
                SetProperty(ref _pqsCode, value);
                PopulateCCEResults();
            }
        }

        private string _equipmentModel;
        public string EquipmentModel
        {
            get => _equipmentModel;
            set
            {
                SetProperty(ref _equipmentModel, value);
                // After the results refresh, OnEquipmentModelChanged narrows codes, and for E003
                // also types, to records matching both manufacturer and model. The manufacturer
                // and model lists are left unchanged.
                PopulateCCEResults();
                OnEquipmentModelChanged();
            }
        }

        private string _cce3Type;
        public string CCE3Type
        {
            get => _cce3Type;
            set
            {
                // Type only narrows results, and PopulateCCEResults applies it solely in the E003
                // branch.
                SetProperty(ref _cce3Type, value);
                PopulateCCEResults();
            }
        }

        public TableViewModel CceTableViewModel { get; set; }

        private bool _showVaccines;
        public bool ShowVaccines
        {
            get => _showVaccines;
            set => SetProperty(ref _showVaccines, value);
        }

        private bool _showE3;
        public bool ShowE3
        {
            get => _showE3;
            set
            {
                SetProperty(ref _showE3, value);
                // ShowEquipment is computed from the three flags and has no setter, so each flag
                // raises its change notification by hand to keep bindings on it current.
                RaisePropertyChanged(nameof(ShowEquipment));
            }
        }

        private bool _showE4;
        public bool ShowE4
        {
            get => _showE4;
            set
            {
                SetProperty(ref _showE4, value);
                RaisePropertyChanged(nameof(ShowEquipment));
            }
        }

        private bool _showE5;
        public bool ShowE5
        {
            get => _showE5;
            set
            {
                SetProperty(ref _showE5, value);
                RaisePropertyChanged(nameof(ShowEquipment));
            }
        }

        /// <summary>
        /// True when an equipment catalogue is selected. OnTypeChanged sets at most one of the
        /// three flags to true at a time, so the shared equipment view shows a single catalogue.
        /// </summary>
        public bool ShowEquipment => ShowE3 || ShowE4 || ShowE5;

        // Shared
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reruns the type dispatch with the current PqsType on every navigation to this page.
            // This resets the visibility flags, reloads the equipment option lists for an
            // equipment type, and empties the equipment table. The parameters are not read.
            OnTypeChanged();
        }

        private void InitializeLists()
        {
            // Types menu
            var equipment = new List<string> { " ", _vaccine, _cce3, _cce4, _cce5 };
            // The leading single space is the blank choice. OnTypeChanged treats it as no
            // catalogue through IsNullOrWhiteSpace and hides every section.
            PqsTypes = new ObservableCollection<string>(equipment);

            // Vaccine Types
            var vTypes = new List<string> { " " };
            // Every filter treats the single-space entry as unset, since IsNullOrWhiteSpace(" ")
            // is true. Distinct runs before the null check, so nulls collapse to one entry and are
            // then dropped; for example, names A, null, A, B yield " ", A, B.
            vTypes.AddRange(_vaccinesRepo.Get().Select(v => v.VaccineTypeName)
                                         .Distinct()
                                         .Where(x => x != null)
                                         .OrderBy(t => t));
            VaccineTypes = new ObservableCollection<string>(vTypes);

            // Manufacturers
            var vManufacturers = new List<string> { " " };
            vManufacturers.AddRange(_vaccinesRepo.Get().Select(v => v.Manufacturer)
                                         .Distinct()
                                         .Where(x => x != null)
                                         .OrderBy(t => t));
            VaccineManufacturers = new ObservableCollection<string>(vManufacturers);

            // Commercial Names
            var vComms = new List<string> { " " };
            vComms.AddRange(_vaccinesRepo.Get().Select(v => v.CommercialName)
                                         .Distinct()
                                         .Where(x => x != null)
                                         .OrderBy(t => t));
            VaccineCommercialNames = new ObservableCollection<string>(vComms);

            // Formulations
            var vForms = new List<string> { " " };
            vForms.AddRange(_vaccinesRepo.Get().Select(v => v.PharmaceuticalForm)
                                         .Distinct()
                                         .Where(x => x != null)
                                         .OrderBy(t => t));
            VaccineFormulations = new ObservableCollection<string>(vForms);

            // Presentations
            var vPres = new List<string> { " " };
            vPres.AddRange(_vaccinesRepo.Get().Select(v => v.Presentation)
                                         .Distinct()
                                         .Where(x => x != null)
                                         .OrderBy(t => t));
            VaccinePresentations = new ObservableCollection<string>(vPres);

            //Doses
            var vDoses = new List<string> { " " };
            // Dose counts are ordered with SortComparer, whereas the lists above use the default
            // string order.
            vDoses.AddRange(_vaccinesRepo.Get().Select(v => v.DosesCount)
                                         .Distinct()
                                         .Where(x => x != null)
                                         .OrderBy(t => t, new SortComparer()));
            VaccineDoses = new ObservableCollection<string>(vDoses);

            // Table 
            PrepareVaccinesTable();
            // Both tables are created here after the option lists. They start with no rows until a
            // type or filter change fills them.
            PrepareCceTable();


        }

        private void OnTypeChanged()
        {
            // A blank or whitespace-only type hides every section.
            if (string.IsNullOrWhiteSpace(PqsType))
            {
                ShowVaccines = ShowE3 = ShowE4 = ShowE5 = false;
            }
            else if (PqsType == _vaccine)
            {
                ShowVaccines = true;
                ShowE3 = ShowE4 = ShowE5 = false;
            }
            else if (PqsType == _cce3)
            {
                ShowE3 = true;
                ShowVaccines = ShowE4 = ShowE5 = false;
                // One equipment table serves all three catalogues, so its title is switched to the
                // selected label. The option lists are then reloaded from that catalogue's
                // repository.
                CceTableViewModel.Title = _cce3;
                PrepareEquipmentFilters();
            }
            else if (PqsType == _cce4)
            {
                ShowE4 = true;
                ShowVaccines = ShowE3 = ShowE5 = false;
                CceTableViewModel.Title = _cce4;
                PrepareEquipmentFilters();
            }
            else if (PqsType == _cce5)
            {
                ShowE5 = true;
                ShowVaccines = ShowE3 = ShowE4 = false;
                CceTableViewModel.Title = _cce5;
                PrepareEquipmentFilters();
            }

            // Runs after every branch, including blank and vaccine, so a type change always
            // empties the shared equipment table. The vaccine table's rows are not touched here.
            CceTableViewModel.Rows = new List<List<string>>();
        }

        private void PrepareEquipmentFilters()
        {
            // Dispatches on the current menu label. A blank or vaccine type matches nothing and
            // leaves the equipment lists as they were.
            if (PqsType == _cce3)
                PrepareCCE3Filters();
            else if (PqsType == _cce4)
                PrepareCCE4Filters();
            else if (PqsType == _cce5)
                PrepareCCE5Filters();
        }

        private void PrepareCCE3Filters()
        {
            // Projects only the four columns the pickers need. The projection is deferred, so each
            // list below runs it again over the repository result.
            var all = _cce3Repo.Get().Select(e => new { e.Model, e.Manufacturer, e.PQSNumber, e.Type });

            // Menus
            var mCols = new List<string>() { " " };
            mCols.AddRange(all.Select(c => c.Manufacturer).Distinct().Where(x => x != null).OrderBy(e => e));
            EquipmentManufacturers = new ObservableCollection<string>(mCols);

            var pCols = new List<string>() { " " };
            pCols.AddRange(all.Select(c => c.PQSNumber).Distinct().Where(x => x != null).OrderBy(e => e));
            PqsCodes = new ObservableCollection<string>(pCols);

            var moCols = new List<string>() { " " };
            moCols.AddRange(all.Select(c => c.Model).Distinct().Where(x => x != null).OrderBy(e => e));
            EquipmentModels = new ObservableCollection<string>(moCols);

            var tCols = new List<string>() { " " };
            // Built only for E003. Both the leading Where and the later null check drop null
            // types.
            tCols.AddRange(all.Where(c => c.Type != null).Select(c => c.Type).Distinct().Where(x => x != null).OrderBy(e => e));
            CCE3Types = new ObservableCollection<string> (tCols);
        }

        private void PrepareCCE4Filters()
        {
            // E004 records are offered by manufacturer, code and model only; no type list is built
            // here.
            var all = _cce4Repo.Get().Select(e => new { e.Model, e.Manufacturer, e.PQSNumber });

            // Menus
            var mCols = new List<string>() { " " };
            mCols.AddRange(all.Select(c => c.Manufacturer).Distinct().Where(x => x != null).OrderBy(e => e));
            EquipmentManufacturers = new ObservableCollection<string>(mCols);

            var pCols = new List<string>() { " " };
            pCols.AddRange(all.Select(c => c.PQSNumber).Distinct().Where(x => x != null).OrderBy(e => e));
            PqsCodes = new ObservableCollection<string>(pCols);

            var moCols = new List<string>() { " " };
            moCols.AddRange(all.Select(c => c.Model).Distinct().Where(x => x != null).OrderBy(e => e));
            EquipmentModels = new ObservableCollection<string>(moCols);

        }

        private void PrepareCCE5Filters()
        {
            // Same three-list build as E004, run against the E005 repository.
            var all = _cce5Repo.Get().Select(e => new { e.Model, e.Manufacturer, e.PQSNumber });

            // Menus
            var mCols = new List<string>() { " " };
            mCols.AddRange(all.Select(c => c.Manufacturer).Distinct().Where(x => x != null).OrderBy(e => e));
            EquipmentManufacturers = new ObservableCollection<string>(mCols);

            var pCols = new List<string>() { " " };
            pCols.AddRange(all.Select(c => c.PQSNumber).Distinct().Where(x => x != null).OrderBy(e => e));
            PqsCodes = new ObservableCollection<string>(pCols);

            var moCols = new List<string>() { " " };
            moCols.AddRange(all.Select(c => c.Model).Distinct().Where(x => x != null).OrderBy(e => e));
            EquipmentModels = new ObservableCollection<string>(moCols);
        }

        // Vaccines
        private void PrepareVaccinesTable()
        {
            // The tap command passes the tapped row's index to OnTableRowTapped, which looks that
            // index up in RowsIds.
            VaccinesTableViewModel = new TableViewModel()
            {
                RowTappedCommand = new Command<int>(OnTableRowTapped)
            };

            // Header order must match the cell order built in PopulateVaccineResults, where doses
            // come fourth, before formulation and presentation.
            var headers = new List<string>() { _translate.GetTranslation("Type", "Type"),
                                               _translate.GetTranslation("Manufacturer", "Manufacturer"),
                                               _translate.GetTranslation("CommercialName", "Commercial Name"),
                                               _translate.GetTranslation("DosesPrimaryContainer", "Doses Primary Container"),
                                               _translate.GetTranslation("PharmaceuticalForm", "Formulation"),
                                               _translate.GetTranslation("Presentation", "Presentation") };
            VaccinesTableViewModel.Headers = headers;
        }

        /// <summary>
        /// Applies each non-blank vaccine filter as an equality match, and all applied filters must
        /// hold together. isPicked reports whether at least one filter was applied. With none, the
        /// caller shows no rows rather than the whole catalogue.
        /// </summary>
        private List<V3PVaccine> GetVaccines(out bool isPicked)
        {
            var query = _vaccinesRepo.Get();
            isPicked = false;

            if (!string.IsNullOrWhiteSpace(VaccineType))
            {
                isPicked = true;
                query = query.Where(v => v.VaccineTypeName == VaccineType);
            }

            if (!string.IsNullOrWhiteSpace(VaccineManufacturer))
            {
                isPicked = true;
                query = query.Where(v => v.Manufacturer == VaccineManufacturer);
            }

            if (!string.IsNullOrWhiteSpace(VaccineCommercialName))
            {
                isPicked = true;
                query = query.Where(v => v.CommercialName == VaccineCommercialName);
            }

            if (!string.IsNullOrWhiteSpace(VaccineFormulation))
            {
                isPicked = true;
                query = query.Where(v => v.PharmaceuticalForm == VaccineFormulation);
            }

            if (!string.IsNullOrWhiteSpace(VaccinePresentation))
            {
                isPicked = true;
                query = query.Where(v => v.Presentation == VaccinePresentation);
            }

            if (!string.IsNullOrWhiteSpace(VaccineDose))
            {
                isPicked = true;
                query = query.Where(v => v.DosesCount == VaccineDose);
            }

            // Orders by all six fields in turn with SortComparer, so ties on earlier fields are
            // broken by later ones.
            var result = query.OrderBy(v => v.VaccineTypeName, new SortComparer())
                              .ThenBy(v => v.Manufacturer, new SortComparer())
                              .ThenBy(v => v.CommercialName, new SortComparer())
                              .ThenBy(v => v.PharmaceuticalForm, new SortComparer())
                              .ThenBy(v => v.Presentation, new SortComparer())
                              .ThenBy(v => v.DosesCount, new SortComparer());

            return result.ToList();
        }

        // Populate filters vaccines
        private void PopulateVaccineResults()
        {
            var results = GetVaccines(out bool isPicked);
            var rows = new List<List<string>>();
            var ids = new List<string>();

            // With no filter applied the table is emptied rather than listing the whole catalogue.
            // Applied filters that match nothing also produce empty lists.
            if (isPicked)
            {
                // This second OrderBy sorts type names with the default comparer. LINQ OrderBy is
                // stable, so rows with equal type names keep the SortComparer order from
                // GetVaccines.
                foreach (var row in results.OrderBy(e => e.VaccineTypeName))
                {
                    var rowItem = new List<string>();
                    rowItem.Add(row.VaccineTypeName);
                    rowItem.Add(row.Manufacturer);
                    rowItem.Add(row.CommercialName);
                    // Doses go fourth here to line up with the fourth header.
                    rowItem.Add(row.DosesCount);
                    rowItem.Add(row.PharmaceuticalForm);
                    rowItem.Add(row.Presentation);

                    rows.Add(rowItem);
                    // ids grows in step with rows, so RowsIds[i] is the Id of the record shown in
                    // row i.
                    ids.Add(row.Id);
                }
            }

            VaccinesTableViewModel.Rows = rows;
            VaccinesTableViewModel.RowsIds = ids;
        }

        /// <summary>
        /// Rebuilds the option lists after the changed level, then refreshes results. Each branch
        /// recomputes the next list from records matching every earlier non-blank selection, then
        /// recurses on that next property. For example, setting VaccineType recurses through
        /// Manufacturer, CommercialName, Formulation and Presentation to VaccineDose, which matches
        /// no branch. PopulateVaccineResults then runs at each level as the calls return. Only
        /// option lists are replaced; the selected values stay as they were.
        /// </summary>
        private void OnVaccineFilterChanged(string changedProperty)
        {
            if(changedProperty == nameof(VaccineType))
            {
                // A blank VaccineType lets every record through, so all manufacturers are offered
                // again. The cascade lists are ordered with SortComparer.
                var uniqueManufacturers = _vaccinesRepo.Get().Where(v => string.IsNullOrWhiteSpace(VaccineType) || v.VaccineTypeName == VaccineType)
                                                  .Select(v => v.Manufacturer).Distinct().OrderBy(m => m, new SortComparer());

                var cols = new List<string>() { " " };
                cols.AddRange(uniqueManufacturers);
                VaccineManufacturers = new ObservableCollection<string>(cols);
                // Continues the cascade one level down. Recursion stops because each branch hands
                // off to the next property and VaccineDose has no branch.
                OnVaccineFilterChanged(nameof(VaccineManufacturer));
            }
            else if (changedProperty == nameof(VaccineManufacturer))
            {
                var uniqueCommercials = _vaccinesRepo.Get().Where(v => (string.IsNullOrWhiteSpace(VaccineType) || v.VaccineTypeName == VaccineType) &&
                (string.IsNullOrWhiteSpace(VaccineManufacturer) || v.Manufacturer == VaccineManufacturer))
                                                  .Select(v => v.CommercialName).Distinct().OrderBy(m => m, new SortComparer());

                var cols = new List<string>() { " " };
                cols.AddRange(uniqueCommercials);
                VaccineCommercialNames = new ObservableCollection<string>(cols);
                OnVaccineFilterChanged(nameof(VaccineCommercialName));
            }
            else if (changedProperty == nameof(VaccineCommercialName))
            {
                var uniqueFormulations = _vaccinesRepo.Get().Where(v => (string.IsNullOrWhiteSpace(VaccineType) || v.VaccineTypeName == VaccineType) &&
                (string.IsNullOrWhiteSpace(VaccineManufacturer) || v.Manufacturer == VaccineManufacturer) &&
                (string.IsNullOrWhiteSpace(VaccineCommercialName) || v.CommercialName == VaccineCommercialName))
                                                  .Select(v => v.PharmaceuticalForm).Distinct().OrderBy(m => m, new SortComparer());

                var cols = new List<string>() { " " };
                cols.AddRange(uniqueFormulations);
                VaccineFormulations = new ObservableCollection<string>(cols);
                OnVaccineFilterChanged(nameof(VaccineFormulation));
            }
            else if (changedProperty == nameof(VaccineFormulation))
            {
                var uniquePresentations = _vaccinesRepo.Get().Where(v => (string.IsNullOrWhiteSpace(VaccineType) || v.VaccineTypeName == VaccineType) &&
                (string.IsNullOrWhiteSpace(VaccineManufacturer) || v.Manufacturer == VaccineManufacturer) &&
                (string.IsNullOrWhiteSpace(VaccineCommercialName) || v.CommercialName == VaccineCommercialName) &&
                (string.IsNullOrWhiteSpace(VaccineFormulation) || v.PharmaceuticalForm == VaccineFormulation))
                                                  .Select(v => v.Presentation).Distinct().OrderBy(m => m, new SortComparer());

                var cols = new List<string>() { " " };
                cols.AddRange(uniquePresentations);
                VaccinePresentations = new ObservableCollection<string>(cols);
                OnVaccineFilterChanged(nameof(VaccinePresentation));
            }
            else if (changedProperty == nameof(VaccinePresentation))
            {
                // Uses all five earlier selections. For example, type X and manufacturer Y with
                // the rest blank offers only the doses of X vaccines made by Y.
                var uniqueDoses = _vaccinesRepo.Get().Where(v => (string.IsNullOrWhiteSpace(VaccineType) || v.VaccineTypeName == VaccineType) &&
                (string.IsNullOrWhiteSpace(VaccineManufacturer) || v.Manufacturer == VaccineManufacturer) &&
                (string.IsNullOrWhiteSpace(VaccineCommercialName) || v.CommercialName == VaccineCommercialName) &&
                (string.IsNullOrWhiteSpace(VaccineFormulation) || v.PharmaceuticalForm == VaccineFormulation) &&
                (string.IsNullOrWhiteSpace(VaccinePresentation) || v.Presentation == VaccinePresentation))
                                                  .Select(v => v.DosesCount).Distinct().OrderBy(m => m, new SortComparer());

                var cols = new List<string>() { " " };
                cols.AddRange(uniqueDoses);
                VaccineDoses = new ObservableCollection<string>(cols);
                OnVaccineFilterChanged(nameof(VaccineDose));
            }

                // Sits outside the branch chain, so it runs at every level, including a direct
                // VaccineDose change that matches no branch.
                PopulateVaccineResults();
        }

        // Equipment

        private void PrepareCceTable()
        {
            // A single table serves E003, E004 and E005. OnTypeChanged retitles it and empties its
            // rows when the type changes.
            CceTableViewModel = new TableViewModel()
            {
                RowTappedCommand = new Command<int>(OnTableRowTapped)
            };

            // Three columns, in the same order as the cells built in PopulateCCE3, PopulateCCE4
            // and PopulateCCE5.
            var headers = new List<string>() { _translate.GetTranslation("PQSNumber", "PQS Number"),
                                               _translate.GetTranslation("Manufacturer", "Manufacturer"),
                                               _translate.GetTranslation("Model", "Model") };
            CceTableViewModel.Headers = headers;
        }

        private void PopulateCCEResults()
        {
            // Equipment setters call this whatever the PqsType. When the type is blank or vaccine
            // no branch matches and the equipment table keeps its rows.
            if (PqsType == _cce3)
                PopulateCCE3();
            else if (PqsType == _cce4)
                PopulateCCE4();
            else if (PqsType == _cce5)
                PopulateCCE5();
        }

        private void PopulateCCE3()
        {
            var rows = new List<List<string>>();
            var ids = new List<string>();
            // Filters are combined with AND. A blank or whitespace selection, including the
            // leading single-space entry, adds no condition.
            var query = _cce3Repo.Get();
            bool isPicked = false;

            if (!string.IsNullOrWhiteSpace(PqsCode))
            {
                isPicked = true;
                query = query.Where(e => e.PQSNumber == PqsCode);
            }

            if (!string.IsNullOrWhiteSpace(EquipmentManufacturer))
            {
                isPicked = true;
                query = query.Where(e => e.Manufacturer == EquipmentManufacturer);
            }

            if (!string.IsNullOrWhiteSpace(EquipmentModel))
            {
                isPicked = true;
                query = query.Where(e => e.Model == EquipmentModel);
            }

            if (!string.IsNullOrWhiteSpace(CCE3Type))
            {
                isPicked = true;
                query = query.Where(e => e.Type == CCE3Type);
            }

            // With no filter applied, rows and ids stay empty, so the table remains blank until at
            // least one equipment picker has a value.
            if (isPicked)
            {
                // Ordered by PQS number with SortComparer. Each row and its id are appended
                // together so their indexes match for OnTableRowTapped.
                var results = query.OrderBy(e => e.PQSNumber, new SortComparer());

                foreach (var row in results)
                {
                    var rowItem = new List<string>() { row.PQSNumber, row.Manufacturer, row.Model };
                    // The Id is stored as text, and OnTableRowTapped matches it back with
                    // Id.ToString().
                    ids.Add(row.Id.ToString());
                    rows.Add(rowItem);
                }
            }

            // Both lists are replaced with new instances on each refresh rather than edited in
            // place.
            CceTableViewModel.RowsIds = ids;
            CceTableViewModel.Rows = rows;
        }

        private void PopulateCCE4()
        {
            var rows = new List<List<string>>();
            var ids = new List<string>();
            // Same as PopulateCCE3 but without the type filter, which exists only for E003.
            var query = _cce4Repo.Get();
            bool isPicked = false;

            if (!string.IsNullOrWhiteSpace(PqsCode))
            {
                isPicked = true;
                query = query.Where(e => e.PQSNumber == PqsCode);
            }

            if (!string.IsNullOrWhiteSpace(EquipmentManufacturer))
            {
                isPicked = true;
                query = query.Where(e => e.Manufacturer == EquipmentManufacturer);
            }

            if (!string.IsNullOrWhiteSpace(EquipmentModel))
            {
                isPicked = true;
                query = query.Where(e => e.Model == EquipmentModel);
            }

            if (isPicked)
            {
                var results = query.OrderBy(e => e.PQSNumber, new SortComparer());

                foreach (var row in results)
                {
                    var rowItem = new List<string>() { row.PQSNumber, row.Manufacturer, row.Model };
                    rows.Add(rowItem);
                    ids.Add(row.Id.ToString());
                }
            }

            CceTableViewModel.RowsIds = ids;
            CceTableViewModel.Rows = rows;
        }

        private void PopulateCCE5()
        {
            var rows = new List<List<string>>();
            var ids = new List<string>();
            // Same filtering and ordering as PopulateCCE4, run over the E005 repository.
            var query = _cce5Repo.Get();
            bool isPicked = false;

            if (!string.IsNullOrWhiteSpace(PqsCode))
            {
                isPicked = true;
                query = query.Where(e => e.PQSNumber == PqsCode);
            }

            if (!string.IsNullOrWhiteSpace(EquipmentManufacturer))
            {
                isPicked = true;
                query = query.Where(e => e.Manufacturer == EquipmentManufacturer);
            }

            if (!string.IsNullOrWhiteSpace(EquipmentModel))
            {
                isPicked = true;
                query = query.Where(e => e.Model == EquipmentModel);
            }

            if (isPicked)
            {
                var results = query.OrderBy(e => e.PQSNumber, new SortComparer());
                foreach (var row in results)
                {
                    var rowItem = new List<string>() { row.PQSNumber, row.Manufacturer, row.Model };
                    rows.Add(rowItem);
                    ids.Add(row.Id.ToString());
                }
            }

            CceTableViewModel.RowsIds = ids;
            CceTableViewModel.Rows = rows;
        }

        /// <summary>
        /// Narrows the other equipment pickers to records of the chosen manufacturer, and a blank
        /// manufacturer matches all records, restoring the full lists. If nothing matches, Any() is
        /// false and the current lists are kept.
        /// </summary>
        private void OnEquipmentManufacturerChanged()
        {
            // Manufacturer changed -> Filter Codes, Models, Types
            if(PqsType == _cce3)
            {
                var results = _cce3Repo.Get().Where(e => string.IsNullOrWhiteSpace(EquipmentManufacturer) || e.Manufacturer == EquipmentManufacturer);
                

                if (results.Any())
                {
                    //Check Codes
                    var select = results.Select(e => new { e.Model, e.PQSNumber, e.Type });
                    // Codes, models and types here use the default string order, not the
                    // SortComparer used for the result table.
                    var uniqueCodes = select.Select(c => c.PQSNumber).Distinct().OrderBy(e => e);
                    var uniqueModels = select.Select(c => c.Model).Distinct().OrderBy(e => e);
                    var uniqueTypes = select.Select(c => c.Type).Distinct().OrderBy(e => e);

                    var cols = new List<string>() { " " };
                    cols.AddRange(uniqueCodes);
                    PqsCodes = new ObservableCollection<string>(cols);

                    var cols2 = new List<string>() { " " };
                    cols2.AddRange(uniqueModels);
                    EquipmentModels = new ObservableCollection<string>(cols2);

                    var cols3 = new List<string>() { " " };
                    cols3.AddRange(uniqueTypes);
                    CCE3Types = new ObservableCollection<string>(cols3);
                }
            }
            else if(PqsType == _cce4)
            {
                // E004 and E005 have no type list, so only codes and models are narrowed.
                var results = _cce4Repo.Get().Where(e => string.IsNullOrWhiteSpace(EquipmentManufacturer) || e.Manufacturer == EquipmentManufacturer);

                if (results.Any())
                {
                    //Check Codes and Models
                    var uniqueCodes = results.Select(c => c.PQSNumber).Distinct().OrderBy(e => e);
                    var cols = new List<string>() { " " };
                    cols.AddRange(uniqueCodes);
                    PqsCodes = new ObservableCollection<string>(cols);

                    var uniqueModels = results.Select(c => c.Model).Distinct().OrderBy(e => e);
                    var cols2 = new List<string>() { " " };
                    cols2.AddRange(uniqueModels);
                    EquipmentModels = new ObservableCollection<string>(cols2);
                }
            }
            else if (PqsType == _cce5)
            {
                var results = _cce5Repo.Get().Where(e => string.IsNullOrWhiteSpace(EquipmentManufacturer) || e.Manufacturer == EquipmentManufacturer);


                if (results.Any())
                {
                    //Check Codes and Models
                    var uniqueCodes = results.Select(c => c.PQSNumber).Distinct().OrderBy(e => e);
                    var cols = new List<string>() { " " };
                    cols.AddRange(uniqueCodes);
                    PqsCodes = new ObservableCollection<string>(cols);

                    var uniqueModels = results.Select(c => c.Model).Distinct().OrderBy(e => e);
                    var cols2 = new List<string>() { " " };
                    cols2.AddRange(uniqueModels);
                    EquipmentModels = new ObservableCollection<string>(cols2);
                }
            }
        }

        /// <summary>
        /// Narrows by manufacturer and model together, so choosing a model after a manufacturer
        /// offers only codes valid for both. For example, manufacturer M with a blank model gives
        /// all codes of M.
        /// </summary>
        private void OnEquipmentModelChanged()
        {
            // Model changed -> Filter Codes, Types
            if (PqsType == _cce3)
            {
                var results = _cce3Repo.Get().Where(e => (string.IsNullOrWhiteSpace(EquipmentManufacturer) || e.Manufacturer == EquipmentManufacturer) &&
                                                        (string.IsNullOrWhiteSpace(EquipmentModel) || e.Model == EquipmentModel));


                // When nothing matches both selections, the existing lists are kept.
                if (results.Any())
                {
                    //Check Codes
                    var all = results.Select(e => new { e.Model, e.PQSNumber, e.Type });
                    var uniqueCodes = all.Select(c => c.PQSNumber).Distinct().OrderBy(e => e);
                    var unqiueTypes = all.Select(c => c.Type).Distinct().OrderBy(e => e);

                    var cols = new List<string>() { " " };
                    cols.AddRange(uniqueCodes);
                    PqsCodes = new ObservableCollection<string>(cols);

                    var cols3 = new List<string>() { " " };
                    cols3.AddRange(unqiueTypes);
                    CCE3Types = new ObservableCollection<string>(cols3);


                }
            }
            else if (PqsType == _cce4)
            {
                var results = _cce4Repo.Get().Where(e => (string.IsNullOrWhiteSpace(EquipmentManufacturer) || e.Manufacturer == EquipmentManufacturer) &&
                                                        (string.IsNullOrWhiteSpace(EquipmentModel) || e.Model == EquipmentModel));


                if (results.Any())
                {
                    //Check Codes
                    var uniqueCodes = results.Select(c => c.PQSNumber).Distinct().OrderBy(e => e);
                    var cols = new List<string>() { " " };
                    cols.AddRange(uniqueCodes);
                    PqsCodes = new ObservableCollection<string>(cols);
                }
            }
            else if (PqsType == _cce5)
            {
                var results = _cce5Repo.Get().Where(e => (string.IsNullOrWhiteSpace(EquipmentManufacturer) || e.Manufacturer == EquipmentManufacturer) &&
                                                        (string.IsNullOrWhiteSpace(EquipmentModel) || e.Model == EquipmentModel));


                if (results.Any())
                {
                    //Check Codes
                    var uniqueCodes = results.Select(c => c.PQSNumber).Distinct().OrderBy(e => e);
                    var cols = new List<string>() { " " };
                    cols.AddRange(uniqueCodes);
                    PqsCodes = new ObservableCollection<string>(cols);
                }
            }
        }

        /// <summary>
        /// Both tables bind to this handler, so the table to read is chosen by PqsType, not by
        /// which table raised the tap. index must lie within that table's RowsIds.
        /// </summary>
        private void OnTableRowTapped(int index)
        {
            var np = new NavigationParameters();
            if (PqsType == _vaccine)
            {
                var rowId = VaccinesTableViewModel.RowsIds[index];
                // FirstOrDefault returns null when no vaccine has this Id, and that null is passed
                // on as the item.
                var vaccine = _vaccinesRepo.Get().FirstOrDefault(v => v.Id == rowId);
                
                // The "type" value tells the detail page which kind of record "item" holds:
                // vaccine, e3, e4 or e5.
                np.Add("type", "vaccine");
                np.Add("item", vaccine);
            }
            else if (PqsType == _cce3)
            {
                var rowId = CceTableViewModel.RowsIds[index];
                // Ids were stored with ToString in PopulateCCE3, so each record Id is converted
                // the same way before comparing.
                var item = _cce3Repo.Get().FirstOrDefault(v => v.Id.ToString() == rowId);
                
                np.Add("type", "e3");
                np.Add("item", item);
            }
            else if (PqsType == _cce4)
            {
                var rowId = CceTableViewModel.RowsIds[index];
                var item = _cce4Repo.Get().FirstOrDefault(v => v.Id.ToString() == rowId);
                
                np.Add("type", "e4");
                np.Add("item", item);
            }
            else if (PqsType == _cce5)
            {
                var rowId = CceTableViewModel.RowsIds[index];
                var item = _cce5Repo.Get().FirstOrDefault(v => v.Id.ToString() == rowId);
                np.Add("type", "e5");
                np.Add("item", item);
            }
            else
            {
                // A blank type has no table to read, so no navigation happens.
                return;
            }

            // Navigation is started by page name through NavigateTo; this handler does not wait
            // for it to finish.
            NavigateTo("PQSDetailPage", np);
        }

        /// <summary>
        /// async void lets the synchronous tap handler start navigation. The await stays inside
        /// this method and the caller continues at once.
        /// </summary>
        private async void NavigateTo(string path, NavigationParameters np)
        {
            await _navigationService.NavigateAsync(new Uri(path, UriKind.Relative), np);
        }
    }
}
