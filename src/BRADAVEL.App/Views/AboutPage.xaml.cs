/*
 * Page whose hardware back button pops it from the navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {


        public AboutPage()
        {
            InitializeComponent();
        }




        protected override bool OnBackButtonPressed()
        {
            // Starts the pop without awaiting it, and returning true stops the default back
            // handling from also running.
            PopAsync();
            return true;
        }

        async void PopAsync()
        {
            await Navigation.PopAsync();
        }

    }
}
