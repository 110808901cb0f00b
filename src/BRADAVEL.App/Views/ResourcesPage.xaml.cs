/*
 * Shows a tabbed resources page and turns a tapped list item into an open, download or remove
 * request on the page's ResourcesPageViewModel. An action sheet offers only the choices that fit
 * the item's download state, and the label picked is matched back to a command.
 */
using System;
using BRADAVEL.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResourcesPage : TabbedPage
    {
        public ResourcesPage()
        {
            InitializeComponent();

            // Any ResourcesPageViewModel sending "setCurrentPage" switches the visible tab to the
            // favorites tab; the sending instance is ignored.
            MessagingCenter.Subscribe<ResourcesPageViewModel>(this, "setCurrentPage", (ResourcesPageViewModel vm) =>
             {
                 base.CurrentPage = FavoritesTab;
             });
        }

        async void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var vm = this.BindingContext as ResourcesPageViewModel;
            string action;
            var selectedResource = e.Item as RequirementResourceViewModel;
            TranslateExtension translator = new TranslateExtension();
            // Downloaded items offer Remove, items that cannot be downloaded offer only Open, and
            // all others offer Download.
            if (selectedResource.IsDownloaded)
            {
                action = await DisplayActionSheet(selectedResource.Title,
                    translator.GetTranslation("Cancel", "Cancel"), null, translator.GetTranslation("Open", "Open"), translator.GetTranslation("Remove", "Remove"));
            }
            else if (!selectedResource.IsDownloadable)
            {
                action = await DisplayActionSheet(selectedResource.Title,
                    translator.GetTranslation("Cancel", "Cancel"), null, translator.GetTranslation("Open", "Open"));

            }
            else
            {
                action = await DisplayActionSheet(selectedResource.Title, translator.GetTranslation("Cancel", "Cancel"), null, translator.GetTranslation("Open", "Open"), translator.GetTranslation("Download", "Download"));
            }
            // The sheet returns the chosen button's text, so it is compared with the same
            // translated labels; Cancel or dismissing matches none and runs nothing.
            if (action == translator.GetTranslation("Open", "Open"))
            {
                vm.OpenCommand.Execute(selectedResource);
            }
            else if (action == translator.GetTranslation("Download", "Download"))
            {
                vm.DownloadCommand.Execute(selectedResource);
            }
            else if (action == translator.GetTranslation("Remove", "Remove"))
            {
                vm.DeleteDownloadedCommand.Execute(selectedResource);
            }
            // The translator is made per tap and released here once every label lookup is done.
            translator.Dispose();

        }
    }
}
