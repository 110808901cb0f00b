/*
 * Code-behind for a cover page whose button checks and, if needed, requests when-in-use location
 * permission, reads a medium-accuracy position, and writes the rounded coordinates into the bound
 * view model. Each outcome is reported with an alert. The alert strings are translated once in the
 * constructor. A busy flag and a disabled button stop a second tap from starting another lookup
 * while one is running.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnaireCoverPage : ContentPage
    {
        private readonly TranslateExtension _translate;
        /// <summary>
        /// Checked and set before the first await, so a tap that arrives while a lookup is awaiting
        /// sees true and returns at once.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// Yields null when BindingContext is null, and throws if it holds any other type.
        /// </summary>
        private ViewModels.QuestionnaireCoverPageViewModel ViewModel => (ViewModels.QuestionnaireCoverPageViewModel)BindingContext;

        /// <summary>
        /// English defaults that the constructor replaces. Readonly fields may still be assigned
        /// inside the constructor.
        /// </summary>
        private readonly string _gpsLocation = "GPS Location";
        private readonly string _needGps = "Need access to GPS Location";
        private readonly string _gpsUpdated = "GPS Location updated.";
        private readonly string _ok = "Ok";
       
        public QuestionnaireCoverPage()
        {
            InitializeComponent();
            _translate = new TranslateExtension();
            // Each call passes the field's English default along with the translation key.
            _gpsLocation = _translate.GetTranslation("GpsLocation", _gpsLocation);
            _needGps = _translate.GetTranslation("NeedGpsLocationMessage", _needGps);
            _ok = _translate.GetTranslation("OK", _ok);
            _gpsUpdated = _translate.GetTranslation("GpsLocationUpdatedMessage", _gpsUpdated);
        }

        /// <summary>
        /// Returning true marks the press as handled, so the page is not popped by default and
        /// navigation is left to the command. With no view model, the press is swallowed and
        /// nothing happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ViewModel?.ReturnToQuestionnairesList.Execute(null);
            return true;
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            if (_busy)
            {
                return;
            }
            _busy = true;
            ((Button)sender).IsEnabled = false;

            try
            {
               var locationPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
               // Any status other than Granted gets an explanation first and then a permission
               // request.
               if (locationPermissionStatus != PermissionStatus.Granted)
               {
                   await DisplayAlert(_gpsLocation, _needGps, _ok);
                   locationPermissionStatus = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
               }

               if (locationPermissionStatus == PermissionStatus.Granted)
               {
                   try
                    {
                        var location = await Geolocation.GetLocationAsync(new GeolocationRequest(
                            GeolocationAccuracy.Medium));

                        var control = (ViewModels.QuestionnaireCoverPageViewModel)BindingContext;
                        if (control != null)
                        {
                            // Rounds to three decimals. For example, 52.37403 and 4.88969 give
                            // "52.374 4.89". ToString uses the current culture, so the decimal
                            // separator may be a comma.
                            control.GpsLocation = Math.Round(location.Latitude, 3).ToString()+ " "+ Math.Round(location.Longitude, 3);
                            // With the fallback labels the text reads "Lat:52.374 Long:4.89", with
                            // no space after each label.
                            control.GpsLocationText = _translate.GetTranslation("Latitude", "Lat:") +Math.Round(location.Latitude, 3).ToString()+ " " + _translate.GetTranslation("Longitude", "Long:") + Math.Round(location.Longitude, 3);
                            await DisplayAlert(_gpsLocation, _gpsUpdated, _ok);
                        }
                        else
                        {
                            // Without a bound view model there is nowhere to store the position,
                            // so this reports it as a failure.
                            await DisplayAlert(_gpsLocation, _translate.GetTranslation("CouldNotRetrieveGpsLocationMessage", "Could not retrieve the GPS Location. Please try again."), _ok);
                        }
                    }
                    catch(FeatureNotSupportedException)
                    {
                        // Each specific Essentials exception maps to its own message, and anything
                        // else falls through to the generic catch below.
                        await DisplayAlert(_gpsLocation, _translate.GetTranslation("GpsLocationNotEnabledMessage", "GPS Location is not supported on this device"), _ok);
                    }
                    catch (FeatureNotEnabledException)
                    {
                        await DisplayAlert(_gpsLocation, _translate.GetTranslation("GpsLocationNotEnabledMessage", "GPS Location is not enabled. Check device settings"), _ok);
                    }
                    catch (PermissionException)
                    {
                        await DisplayAlert(_gpsLocation, _translate.GetTranslation("GpsLocationNotEnabledMessage", "GPS Location is denied. Check device settings"), _ok);
                    }
                    catch (Exception)
                    {
                        // Unable to get location
                        await DisplayAlert(_gpsLocation, _translate.GetTranslation("CouldNotRetrieveGpsLocationMessage", "Could not retrieve the GPS Location. Please try again."), _ok);
                    }
                } 
                else if (locationPermissionStatus != PermissionStatus.Unknown)
               {
                  // Only Unknown skips an alert. Denied, Restricted and the other non-granted
                  // statuses show this message.
                  await DisplayAlert(_gpsLocation, _translate.GetTranslation("GpsLocationAccessDeniedMessage", "GPS Location access denied, please try again."), _ok);
               }
            }
            catch (Exception ex)
            {
                // Catches failures from the permission calls themselves and shows the raw
                // exception message.
                await DisplayAlert(_translate.GetTranslation("Error", "Error", false, ":"), ex.Message, "OK");
            }
            ((Button)sender).IsEnabled = true;
            // Reached after the try completes, so the button becomes usable again.
            _busy = false;
        }
    }
}
