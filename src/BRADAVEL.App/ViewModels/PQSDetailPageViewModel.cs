/*
 * Shows a read-only list of labelled details for one item passed in by navigation: a vaccine or
 * one of three kinds of cold chain equipment. OnNavigatedTo reads the "type" and "item" parameters
 * and casts the item to the model class that matches the type. It then builds one
 * LabeledPropertyViewModel per shown property, each with a translated label, sets the page title
 * and publishes the list through Fields. The view model keeps no other state, so the list is
 * rebuilt on every navigation to the page.
 */
using Prism.Navigation;
using System.Collections.Generic;
using BRADAVEL.App.Model;
using Xamarin.Forms;

namespace BRADAVEL.App.ViewModels
{
    /// <summary>
    /// Detail page for vaccine and equipment items. All of its content comes from the navigation
    /// parameters; nothing is loaded from a repository.
    /// </summary>
    public class PQSDetailPageViewModel : BasePageViewModel
    {
        /// <summary>
        /// One TranslateExtension serves every label. Each call passes a translation key together
        /// with the English text that goes with it.
        /// </summary>
        private readonly TranslateExtension _translate;

        private IList<LabeledPropertyViewModel> _fields;

        public IList<LabeledPropertyViewModel> Fields
        {
            get => _fields;
            // SetProperty raises a change only when a different list is assigned. OnNavigatedTo
            // always assigns a new list, so the view refreshes on every navigation.
            set { SetProperty(ref _fields, value); }
        }

        public PQSDetailPageViewModel()
        {
            _translate = new TranslateExtension();
        }

        /// <summary>
        /// Expects two parameters, "type" and "item". If "type" is missing, ToString is called on
        /// null and throws. If the item is not the class that matches the type, the cast throws.
        /// Any type other than vaccine, e3, e4 or e5 gives an empty list under the Equipment
        /// Details title.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var type = parameters["type"].ToString();

            // Built locally and assigned to Fields once at the end, so the view gets a single
            // change notification with the complete list. The order of the Add calls is the order
            // in which the rows are shown.
            var fields = new List<LabeledPropertyViewModel>();

            // Vaccine branch: 22 rows, each copied as it is from V3PVaccine with no placeholder
            // for null, followed by the vaccine title.
            if (type == "vaccine")
            {
                // The cast requires the item to be a V3PVaccine whenever type is "vaccine".
                var vaccine = (V3PVaccine)parameters["item"];

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.VaccineType,
                    Label = _translate.GetTranslation("Type", "Type")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.Manufacturer,
                    Label = _translate.GetTranslation("Manufacturer", "Manufacturer")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.CommercialName,
                    Label = _translate.GetTranslation("CommercialName", "Commercial Name")
                });

                // Here the translation key and the English text differ (PharmaceuticalForm is
                // shown as Formulation), so look labels up by key, not by the text on screen.
                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.PharmaceuticalForm,
                    Label = _translate.GetTranslation("PharmaceuticalForm", "Formulation")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.Presentation,
                    Label = _translate.GetTranslation("Presentation", "Presentation")
                });

                // DosesCount is labelled with the DosesPrimaryContainer key.
                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.DosesCount,
                    Label = _translate.GetTranslation("DosesPrimaryContainer", "Doses Primary Container")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.PrequalificationStatus,
                    Label = _translate.GetTranslation("PrequalificationStatus", "Pre-qualification Status")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.ShelfLife,
                    Label = _translate.GetTranslation("ShelfLife", "Shelf Life")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.VaccinePreservative,
                    Label = _translate.GetTranslation("VaccinePreservative", "Vaccine Preservative")
                });

                // The AdministrationRoute value uses the shorter AdminRoute key, shown as
                // Administrative Route.
                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.AdministrationRoute,
                    Label = _translate.GetTranslation("AdminRoute", "Administrative Route")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.VaccineStorageTemperature,
                    Label = _translate.GetTranslation("StorageTemperature", "Storage Temperature")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.VaccineVialMonitor,
                    Label = _translate.GetTranslation("VaccineVialMonitor", "Vaccine Vial Monitor")
                });

                // MultidoseVialPolicy is labelled with the MdvpDiscardTime key, whose English text
                // includes the days unit.
                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.MultidoseVialPolicy,
                    Label = _translate.GetTranslation("MdvpDiscardTime", "MDVP Discard Time (days)")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.VaccineSecondaryVolume,
                    Label = _translate.GetTranslation("SecondaryVolume", "Secondary Volume")
                });

                 fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.VaccineTertiaryVolume,
                    Label = _translate.GetTranslation("TertiaryVolume", "Tertiary Volume")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.DiluentBundled,
                    Label = _translate.GetTranslation("DiluentBundledVaccine", "Diluent Bundled with Vaccine")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.DiluentStorageTemperature,
                    Label = _translate.GetTranslation("DiluentStorageTemperature", "Diluent Storage Temperature")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.DiluentSecondaryVolume,
                    Label = _translate.GetTranslation("DiluentSecondaryVolume", "Diluent Secondary Volume")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.DiluentTertiaryVolume,
                    Label = _translate.GetTranslation("DiluentTertiaryVolume", "Diluent Tertiary Volume")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.FreezeSensitive,
                    Label = _translate.GetTranslation("FreezeSensitive", "Freeze Sensitive")
                });

                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.AlAdjuvant,
                    Label = _translate.GetTranslation("AluminumAdjuvant", "Aluminum Adjuvant")
                });

                // The TypeName key has the same text, without a space, as its English fallback.
                fields.Add(new LabeledPropertyViewModel
                {
                    Value = vaccine.VaccineTypeName,
                    Label = _translate.GetTranslation("TypeName", "TypeName")
                });

                // Only this branch sets the vaccine title; every other type falls through to the
                // equipment title below.
                PageTitle = _translate.GetTranslation("VaccineDetails", "Vaccine Details");
            }
            else
            {
                // Equipment branches. Each one starts with the same PQS number, manufacturer,
                // model and status rows, and all share the title set after the if chain.
                if (type == "e3")
                {
                    // E003 branch: 18 rows. The cast requires a ColdChainEquipmentE003 when type
                    // is "e3".
                    var e3 = (ColdChainEquipmentE003)parameters["item"];
                
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.PQSNumber,
                        Label = _translate.GetTranslation("PQSNumber", "PQS Number")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.Manufacturer,
                        Label = _translate.GetTranslation("Manufacturer", "Manufacturer")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.Model,
                        Label = _translate.GetTranslation("Model", "Model")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.PQSStatus,
                        Label = _translate.GetTranslation("PQSStatus", "PQS Status")
                    });
                    // Reuses the Type key of the vaccine branch, so both pages show the same label
                    // text.
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.Type,
                        Label = _translate.GetTranslation("Type", "Type")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.EnergySource,
                        Label = _translate.GetTranslation("EnergySource", "Energy Source")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.Chest,
                        Label = _translate.GetTranslation("Chest", "Chest")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.Lining,
                        Label = _translate.GetTranslation("Lining", "Lining")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.ClimateZone,
                        Label = _translate.GetTranslation("ClimateZone", "Climate Zone")
                    });
                    // The four capacities are optional values. A null value shows as "-", and any
                    // other value as its ToString result; for example, a capacity of 45 shows as
                    // "45".
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.RefrigeratorNetStorageCapacity?.ToString() ?? "-",
                        Label = _translate.GetTranslation("RefrigeratorNetStorageCapacity", "Net Storage Capacity (Refrigerator)")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.RefrigeratorGrossStorageCapacity?.ToString() ?? "-",
                        Label = _translate.GetTranslation("RefrigeratorGrossStorageCapacity","Gross Storage Capacity (Refrigerator)")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.FreezerNetStorageCapacity?.ToString() ?? "-",
                        Label = _translate.GetTranslation("FreezerNetStorageCapacity", "Net Storage Capacity (Freezer)")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.FreezerGrossStorageCapacity?.ToString() ?? "-",
                        Label = _translate.GetTranslation("FreezerGrossStorageCapacity", "Gross Storage Capacity (Freezer)")
                    });
                    // Turns the refrigerant flag into a translated Yes or No. Only a
                    // case-insensitive match of "Yes" gives Yes, so "YES" gives Yes, while null,
                    // "No" or any other text gives No. The same Yes or No string serves as both
                    // the key and the fallback text.
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = _translate.GetTranslation(
                            e3.OzoneFriendlyRefrigerant?.Equals("Yes",
                                System.StringComparison.CurrentCultureIgnoreCase) ?? false
                                ? "Yes"
                                : "No", 
                            e3.OzoneFriendlyRefrigerant?.Equals("Yes",
                                System.StringComparison.CurrentCultureIgnoreCase) ?? false
                                ? "Yes"
                                : "No"),
                        Label = _translate.GetTranslation("OzoneFriendlyRefrigerant", "Ozone friendly refrigerant")
                    });
                    // The remaining E003 rows are shown exactly as stored, without the translation
                    // or the "-" placeholder applied above.
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.VoltageRegulator,
                        Label = _translate.GetTranslation("VoltageRegulator", "Voltage Regulator")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.FreezeProtection,
                        Label = _translate.GetTranslation("FreezeProtection", "Freeze Protection")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.AutomaticDefrosting,
                        Label = _translate.GetTranslation("AutomaticDefrosting", "Automatic Defrosting")
                    });
                    // The last E003 row. Like the rows just above, it shows the raw stored text,
                    // unlike the translated ozone row.
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e3.DoorAlarm,
                        Label = _translate.GetTranslation("DoorAlarm", "Door Alarm")
                    });
                }
                else if (type == "e4")
                {
                    // E004 branch: 8 rows. The cast requires a ColdChainEquipmentE004 when type is
                    // "e4".
                    var e4 = (ColdChainEquipmentE004)parameters["item"];

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.PQSNumber,
                        Label = _translate.GetTranslation("PQSNumber", "PQS Number")
                    });

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.Manufacturer,
                        Label = _translate.GetTranslation("Manufacturer", "Manufacturer")
                    });

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.Model,
                        Label = _translate.GetTranslation("Model", "Model")
                    });

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.PQSStatus,
                        Label = _translate.GetTranslation("PQSStatus", "PQS Status")
                    });
                   
                    // The last four E004 values are optional and show as "-" when null, the same
                    // rule as the E003 capacities.
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.VaccineNetStorageCapacity?.ToString() ?? "-",
                        Label = _translate.GetTranslation("VaccineNetStorageCapacity","Vaccine Net Storage Capacity")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.CoolantPackNominalCapacity?.ToString() ?? "-",
                        Label = _translate.GetTranslation("CoolantPackNominalCapacity", "Coolant Pack Nominal Capacity")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.NumberCoolantPacks?.ToString() ?? "-",
                        Label = _translate.GetTranslation("NumberCoolantPacks", "Number Coolant Packs")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e4.ExternalVolume?.ToString() ?? "-",
                        Label = _translate.GetTranslation("ExternalVolume", "External Volume")
                    });
                }
                else if (type == "e5")
                {
                    // E005 branch: 6 rows. The cast requires a ColdChainEquipmentE005 when type is
                    // "e5".
                    var e5 = (ColdChainEquipmentE005)parameters["item"];

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e5.PQSNumber,
                        Label = _translate.GetTranslation("PQSNumber", "PQS Number")
                    });

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e5.Manufacturer,
                        Label = _translate.GetTranslation("Manufacturer", "Manufacturer")
                    });

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e5.Model,
                        Label = _translate.GetTranslation("Model", "Model")
                    });

                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e5.PQSStatus,
                        Label = _translate.GetTranslation("PQSStatus", "PQS Status")
                    });

                    // ExternalVolume and NominalCapacity follow the same rule as the other
                    // equipment numbers: null shows as "-".
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e5.ExternalVolume?.ToString() ?? "-",
                        Label = _translate.GetTranslation("ExternalVolume", "External Volume")
                    });
                    fields.Add(new LabeledPropertyViewModel
                    {
                        Value = e5.NominalCapacity?.ToString() ?? "-",
                        Label = _translate.GetTranslation("NominalCapacity", "Nominal Capacity")
                    });
                }

                // Set for every type that is not a vaccine, including unknown types that added no
                // rows.
                PageTitle = _translate.GetTranslation("EquipmentDetails", "Equipment Details");
            }

            // Publishes the finished list in one assignment, which replaces whatever the previous
            // navigation showed.
            Fields = fields;
        }
    }

    /// <summary>
    /// A plain pair of label and value with no change notification. The view shows the values set
    /// at creation, and later changes to an instance do not reach the view.
    /// </summary>
    public class LabeledPropertyViewModel
    {
        public string Value { get; set; }
        public string Label { get; set; }
    }

}
