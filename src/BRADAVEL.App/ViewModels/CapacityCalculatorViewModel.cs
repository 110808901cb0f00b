/*
 * Computes storage figures for a room from its three dimensions and a list of shelf units, then
 * sends a chosen figure to the clipboard or back to the page that opened it. The dimension setters
 * and each unit's VolumeChanged event lead into UpdateCalculations, which re-raises the derived
 * totals so bindings refresh. The room height is copied into every unit. The whole state makes a
 * round trip as JSON in the "serializedParameters" navigation parameter: GetSerialized writes it
 * when returning, and PopulateFromString restores it on the next visit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    public class CapacityCalculatorViewModel : BaseQuestionnaireComponentViewModel
    {
        private double _roomLength;
        public double RoomLength
        {
            get => _roomLength;
            set {
                // Length and width don't touch the units, so re-raising the gross figures is
                // enough. Net capacity is unaffected.
                SetProperty(ref _roomLength, value);
                RaisePropertyChanged(nameof(GrossVolume));
                RaisePropertyChanged(nameof(GrossingFactor));
            }
        }

        private double _roomWidth;
        public double RoomWidth
        {
            get => _roomWidth;
            set
            {
                SetProperty(ref _roomWidth, value);
                RaisePropertyChanged(nameof(GrossVolume));
                RaisePropertyChanged(nameof(GrossingFactor));
            }
        }

        private double _roomHeight;
        public double RoomHeight
        {
            get => _roomHeight;
            set
            {
                SetProperty(ref _roomHeight, value);
                RaisePropertyChanged(nameof(GrossVolume));
                // Height goes through UpdateShelves, which gives every unit the new room height
                // and re-raises net capacity and the grossing factor.
                UpdateShelves();
            }
        }

        /// <summary>
        /// Example: 400 × 300 × 250 = 30,000,000, and dividing by 1,000,000 gives 30.
        /// </summary>
        public double GrossVolume => RoomLength * RoomWidth * RoomHeight / 1000000;
        /// <summary>
        /// A net capacity of zero yields 0 instead of a division by zero. Example: a gross figure
        /// of 30 over a net figure of 15 gives 2.
        /// </summary>
        public double GrossingFactor => NetStorageCapacityCubicMeters != 0 ? GrossVolume / NetStorageCapacityCubicMeters : 0;

        public ObservableCollection<ShelfUnit> ShelvingUnits { get; set; }

        /// <summary>
        /// A null or empty list gives 0 without summing.
        /// </summary>
        public double NetStorageCapacity => ShelvingUnits?.Any() == true ? ShelvingUnits.Sum(u => u.Volume) : 0;

        /// <summary>
        /// Chooses the branch in OnSelectCapacity: an empty question id means the calculator copies
        /// to the clipboard instead of returning a value.
        /// </summary>
        private bool IsSimpleCalculator => string.IsNullOrEmpty(QuestionId);

        /// <summary>
        /// Example: unit volumes summing to 15,000 give 15, the figure GrossingFactor divides by.
        /// </summary>
        public double NetStorageCapacityCubicMeters => NetStorageCapacity / 1000;

        public ICommand DeleteUnit { get; set; }

        public ICommand AddUnit { get; set; }

        public ICommand SelectCapacity { get; set; }

        private readonly IPageDialogService _dialogService;
        private readonly TranslateExtension _translationService;

        public CapacityCalculatorViewModel(INavigationService navigationService, IPageDialogService dialogService)
        {
            ShelvingUnits = new ObservableCollection<ShelfUnit>();
            DeleteUnit = new Command<int>(OnDeleteUnit);
            AddUnit = new Command(OnAddUnit);
            SelectCapacity = new Command<double>(async (v) => await OnSelectCapacity(v));
            _navigationService = navigationService;
            _translationService = new TranslateExtension();
            _dialogService = dialogService;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // An empty value or "[]" counts as no saved state, so a single blank unit is created
            // instead.
            if (!string.IsNullOrEmpty((string)parameters["serializedParameters"]) && (string)parameters["serializedParameters"] != "[]")
            {
                PopulateFromString((string)parameters["serializedParameters"]);            
            }

            else
            {
                var unit = new ShelfUnit();
                // The unit is subscribed before it is added so that its volume edits refresh the
                // totals.
                unit.VolumeChanged += OnShelfChanged;

                ShelvingUnits = new ObservableCollection<ShelfUnit>()
                {
                    unit
                };
            }

            RaisePropertyChanged(nameof(ShelvingUnits));

            // A null value becomes "", which makes IsSimpleCalculator true.
            QuestionId = (string) parameters["qtid"] ?? "";
        }

        private void UpdateShelves()
        {
            // Runs whenever the height or the unit list changes, so every unit holds the room's
            // current height.
            foreach (var unit in ShelvingUnits)
            {
                unit.RoomHeight = RoomHeight;
            }

            UpdateCalculations();
        }

        private void OnShelfChanged(object o, EventArgs e)
        {
            UpdateCalculations();
        }

        private void UpdateCalculations()
        {
            RaisePropertyChanged(nameof(NetStorageCapacity));
            RaisePropertyChanged(nameof(NetStorageCapacityCubicMeters));
            RaisePropertyChanged(nameof(GrossingFactor));
        }

        private void OnDeleteUnit(int i)
        {
            // RemoveAt throws ArgumentOutOfRangeException for an index outside the list.
            ShelvingUnits.RemoveAt(i);

            UpdateShelves();

            // The copy is a new instance, so raising ShelvingUnits makes bindings re-read the
            // whole list.
            ShelvingUnits = new ObservableCollection<ShelfUnit>(ShelvingUnits);
            RaisePropertyChanged(nameof(ShelvingUnits));
        }

        private void OnAddUnit()
        {
            var unit = new ShelfUnit();
            unit.VolumeChanged += OnShelfChanged;

            ShelvingUnits.Add(unit);
            // The list is replaced with a new instance as in OnDeleteUnit. UpdateShelves then
            // gives the new unit the current room height and refreshes the totals.
            ShelvingUnits = new ObservableCollection<ShelfUnit>(ShelvingUnits);

            UpdateShelves();
            RaisePropertyChanged(nameof(ShelvingUnits));
        }

        private async Task OnSelectCapacity(double val)
        {
            if (IsSimpleCalculator)
            {
                // val.ToString() uses the current culture, so the decimal separator follows the
                // device settings.
                await Clipboard.SetTextAsync(val.ToString());

                await _dialogService.DisplayAlertAsync("", _translationService.GetTranslation("CopiedToClipboardMessage", "Copied to clipboard"), _translationService.GetTranslation("OK", "Ok"));

            }

            else
            {
                // Returns the question id, the value and the serialized state, so reopening the
                // calculator for this question restores the same room and units.
                await _navigationService.GoBackAsync((new NavigationParameters {
                    { "qtid", QuestionId },
                    {"calculatedVal", val },
                    { "serializedParameters", GetSerialized() }
                }));
            }
        }

        private void PopulateFromString(string serializedParams)
        {
            try
            {
                // Any exception, such as malformed JSON or a null ShelvingUnits list, is swallowed
                // by the empty catch. Dimensions already assigned stay, and ShelvingUnits keeps
                // its previous collection.
                var p = JsonConvert.DeserializeObject<SimplifiedModel>(serializedParams);

                RoomLength = p.RoomLength;
                RoomWidth = p.RoomWidth;
                // This setter runs UpdateShelves over the old units before the restored list
                // replaces them.
                RoomHeight = p.RoomHeight;

                var populatedList = new List<ShelfUnit>();

                foreach (var u in p.ShelvingUnits)
                {
                    populatedList.Add(new ShelfUnit
                    {
                        FloorToBottomShelf = u.FloorToBottomShelf,
                        Height = u.Height,
                        Length = u.Length,
                        NumberOfShelves = u.NumberOfShelves,
                        RoomHeight = u.RoomHeight,
                        Thickness = u.Thickness,
                        Width = u.Width
                    });

                    // The unit is subscribed after the initializer, so any VolumeChanged raised
                    // while its fields are set reaches no handler.
                    populatedList.Last().VolumeChanged += OnShelfChanged;
                }

                ShelvingUnits = new ObservableCollection<ShelfUnit>(populatedList);
                // The change to ShelvingUnits itself is not raised here. OnNavigatedTo raises it
                // after this returns.
                UpdateCalculations();
            }
            catch
            {
            }
        }

        private string GetSerialized()
        {
            // Mirrors PopulateFromString: the three room dimensions and the same seven fields per
            // unit.
            var toSave = new SimplifiedModel
            {
                RoomHeight = RoomHeight,
                RoomLength = RoomLength,
                RoomWidth = RoomWidth,
                ShelvingUnits = new List<SimplifiedShelfUnitModel>()
            };

            foreach(var u in ShelvingUnits)
            {
                toSave.ShelvingUnits.Add(new SimplifiedShelfUnitModel {
                    Height = u.Height,
                    FloorToBottomShelf = u.FloorToBottomShelf,
                    Length = u.Length,
                    NumberOfShelves = u.NumberOfShelves,
                    RoomHeight = u.RoomHeight,
                    Thickness = u.Thickness,
                    Width = u.Width
                });
            }

            return JsonConvert.SerializeObject(toSave);
        }

        /// <summary>
        /// JSON shapes that hold only numbers, so ShelfUnit's event does not take part in
        /// serialization.
        /// </summary>
        protected class SimplifiedModel
        {
            public double RoomLength { get; set; }
            public double RoomWidth { get; set; }
            public double RoomHeight { get; set; }
            public List<SimplifiedShelfUnitModel> ShelvingUnits { get; set; }
        }

        protected class SimplifiedShelfUnitModel
        {  
            public double Length { get; set; }
            public double Width { get; set; }
            public double Height { get; set; }
            public int NumberOfShelves { get; set; }
            public double Thickness { get; set; }
            public double FloorToBottomShelf { get; set; }
            public double RoomHeight { get; set; }
        }
    }

}
