/*
 * Code-behind for a Xamarin.Forms page that passes picker sort choices and list item taps to the
 * bound QuestionRequirementResourcesPageViewModel. A tap shows an action sheet whose buttons
 * depend on the tapped resource's download state. The chosen translated label is then mapped back
 * to the view model's Open, Download or DeleteDownloaded command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BRADAVEL.App.ViewModels;

namespace BRADAVEL.App.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class QuestionRequirementResourcesPage : ContentPage {
        public QuestionRequirementResourcesPage() {
            InitializeComponent();
        }
        
        /// <summary>
        /// Sends the picker's selected item, taken as a string, to SortCommand; returns early when
        /// the BindingContext is not that view model type.
        /// </summary>
        void Picker_SelectedIndexChanged(object sender, EventArgs e) {
            var vm = BindingContext as QuestionRequirementResourcesPageViewModel;
            var picker = sender as Picker;
            if (vm == null)
                return;
            vm.SortCommand.Execute(picker.SelectedItem as string);
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e) {
            var vm = BindingContext as QuestionRequirementResourcesPageViewModel;
            var resource = e.Item as RequirementResourceViewModel;

            var translator = new TranslateExtension ();
            string action = null;
            // Downloaded resources offer Open and Remove, resources that cannot be downloaded
            // offer only Open, and all others offer Open and Download.
            if (resource.IsDownloaded) {
                action = await DisplayActionSheet (resource.Title,
                                                   translator.GetTranslation ("Cancel", "Cancel", false),
                                                   null,
                                                   translator.GetTranslation ("Open", "Open", false),
                                                   translator.GetTranslation("Remove", "Remove", false));
            } else if (!resource.IsDownloadable) {
                action = await DisplayActionSheet (resource.Title,
                                                   translator.GetTranslation ("Cancel", "Cancel", false),
                                                   null,
                                                   translator.GetTranslation ("Open", "Open", false));
            } else {
                action = await DisplayActionSheet (resource.Title,
                                                   translator.GetTranslation ("Cancel", "Cancel", false),
                                                   null,
                                                   translator.GetTranslation ("Open", "Open", false),
                                                   translator.GetTranslation ("Download", "Download", false));
            }
            // DisplayActionSheet returns the text of the pressed button, so the choice is found by
            // comparing it with the same translated labels. Cancel or dismissing the sheet matches
            // none and runs no command.
            if (action == translator.GetTranslation ("Open", "Open", false))
                vm.OpenCommand.Execute (resource);
            else if (action == translator.GetTranslation ("Download", "Download", false))
                vm.DownloadCommand.Execute (resource);
            else if (action == translator.GetTranslation ("Remove", "Remove", false))
                vm.DeleteDownloadedCommand.Execute (resource);
            // Disposed only here because the comparisons above still call GetTranslation.
            translator.Dispose ();
        }
    }
}
