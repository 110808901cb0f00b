/*
 * Backs the resources page: it loads resource entries into view models, splits them into a general
 * list and a favorites list, and lets the user filter by top-level category and criterion, sort,
 * open, download, delete and favorite them. The constructor builds the filter choices and, from
 * the questionnaire requirements, a map from each choice to the resource ids it covers.
 * OnNavigatedTo then loads AllResources, the set that every later refresh reads from. Changing
 * Category or Criterion calls RefreshResources, which narrows AllResources with the chosen maps,
 * while sorting reorders only the list already shown. Commands act on single resource view models
 * and update their flags in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BRADAVEL.App.Infrastructure.Services.Resources;
using System.Windows.Input;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.IO;
using BRADAVEL.App.Helpers;
using BRADAVEL.App.Domain.Entities;
using Prism.Navigation;
using Prism.Services;
using Prism.AppModel;

namespace BRADAVEL.App.ViewModels
{
	public class ResourcesPageViewModel : BaseQuestionnaireComponentViewModel
	{
		private readonly IVersionsRepository _versionsRepository;
		private readonly IResourcesRepository _resourcesRepository;
		private readonly IResourcesService _resourcesService;
		private readonly ICategoriesGeneralRepository _categoriesRepository;
		private readonly ICriteriaGeneralRepository _criteriaRepository;
		private readonly IOrphanQuestionnaireStructureRepository _orphanQuestionnaireRepo;
		/// <summary>
		/// Sort keys are compared as-is with the parameter SortCommand receives. Unlike the labels
		/// below they are never translated, so only these exact strings select a sort.
		/// </summary>
		private readonly string _sortResourceByTitleAsc = "Title (A-Z)";
		private readonly string _sortResourceByTitleDesc = "Title (Z-A)";
		private readonly string _sortResourceByAuthorAsc = "Author (A-Z)";
		private readonly string _sortResourceByAuthorDesc = "Author (Z-A)";
		private readonly string _sortResourceByDateAsc = "Publication date (most recent first)";
		private readonly string _sortResourceByDateDesc = "Publication date (most recent last)";
		private readonly string _sortResourceByTypeAsc = "Type (A-Z)";
		private readonly string _sortResourceByTypeDesc = "Type (Z-A)";
		private readonly IPageDialogService _pageDialogService;
		private ObservableCollection<RequirementResourceViewModel> _resources;
		private ObservableCollection<RequirementResourceViewModel> _favorites;
		private readonly TranslateExtension _translate;
		/// <summary>
		/// Passed to GetTranslation as fallbacks and overwritten with its result in the
		/// constructor, before OnNavigatedTo hands them to each resource view model.
		/// </summary>
		private string _downloadedLabel = "Downloaded";
		private string _notDownloadedLabel = "Not downloaded";
		private string _notDownloadableLabel = "N/A";
		/// <summary>
		/// _all is both the first filter option and the value that RefreshResources reads as no
		/// filtering.
		/// </summary>
		private string _all = "All";
		private IList<string> _categoryOptions;
		private IList<string> _criterionOptions;
		private string _category;
		private string _criterion;

		public ObservableCollection<RequirementResourceViewModel> Resources
		{
			get => _resources;
			set
			{
				SetProperty(ref _resources, value);
			}
		}

		public ObservableCollection<RequirementResourceViewModel> Favorites
		{
			get => _favorites;
			set
			{
				SetProperty(ref _favorites, value);
			}
		}

		public ICommand OpenCommand { get; private set; }
		public ICommand DownloadCommand { get; private set; }
		public ICommand ToggleFavoriteCommand { get; private set; }
		public ICommand DeleteDownloadedCommand { get; private set; }
		public ICommand SortCommand { get; private set; }
		public List<string> SortOptions { get; set; }
		public IDictionary<string, string> Categories { get; set; }
		public IDictionary<string, string> Criteria { get; set; }
		/// <summary>
		/// Built on first read and cached: the translated _all comes first, then the category
		/// display keys in the constructor's code order, and Union drops any key equal to that
		/// first entry. Later changes to Categories are not picked up.
		/// </summary>
		public IList<string> CategoryOptions
		{
			get
			{
				if (_categoryOptions == null)
				{
					_categoryOptions = (new List<string>() { _all }).Union(Categories?.Keys ?? new List<string>()).ToList();
				}
				return _categoryOptions;
			}
		}
		public IList<string> CriterionOptions
		{
			get
			{
				if (_criterionOptions == null)
				{
					_criterionOptions = (new List<string>() { _all }).Union(Criteria?.Keys ?? new List<string>()).ToList();
				}
				return _criterionOptions;
			}
		}
		/// <summary>
		/// Reads as _all until set, so no filter is active by default. In the setter, a first
		/// assignment while the field is still null counts as a change even if it equals _all. Each
		/// change rebuilds both lists with the new filter.
		/// </summary>
		public string Category
		{
			get
			{
				if (_category == null)
				{
					_category = _all;
				}
				return _category;
			}
			set
			{
				var oldValue = _category;
				SetProperty(ref _category, value);
				if (oldValue != _category)
				{
					RefreshResources(refreshAll: true);
				}
			}
		}
		/// <summary>
		/// Same rules as Category; when both filters are set, RefreshResources applies them
		/// together.
		/// </summary>
		public string Criterion
		{
			get
			{
				if (_criterion == null)
				{
					_criterion = _all;
				}
				return _criterion;
			}
			set
			{
				var oldValue = _criterion;
				SetProperty(ref _criterion, value);
				if (oldValue != _criterion)
				{
					RefreshResources(refreshAll: true);
				}
			}
		}
		/// <summary>
		/// Loaded in OnNavigatedTo; every list rebuilt by RefreshResources is drawn from it, so the
		/// same item objects appear in Resources and Favorites.
		/// </summary>
		private List<RequirementResourceViewModel> AllResources { get; set; }
		/// <summary>
		/// Maps the display key, the same text used in Categories or Criteria, to the distinct
		/// resource ids of matching requirements; RefreshResources indexes these maps with the
		/// selected Category or Criterion.
		/// </summary>
		private IDictionary<string, IList<string>> CategoryMapping { get; set; }
		private IDictionary<string, IList<string>> CriterionMapping { get; set; }

		public ResourcesPageViewModel(
			INavigationService navigationService,
			IVersionsRepository versionsRepository,
			IResourcesRepository resourcesRepository,
			IResourcesService resourcesService,
			ICategoriesGeneralRepository categoriesRepository,
			ICriteriaGeneralRepository criteriaRepository,
			IPageDialogService pageDialogService,
			IQuestionnaireRepository questionnaireRepo,
			IOrphanQuestionnaireStructureRepository orphanQuestionnaireRepo)
		{
			_navigationService = navigationService;
			_versionsRepository = versionsRepository;
			_resourcesRepository = resourcesRepository;
			_resourcesService = resourcesService;
			_categoriesRepository = categoriesRepository;
			_criteriaRepository = criteriaRepository;
			_pageDialogService = pageDialogService;
			_questionnaireRepo = questionnaireRepo;
			_orphanQuestionnaireRepo = orphanQuestionnaireRepo;
			OpenCommand = new Command<RequirementResourceViewModel>
				(async (r) =>
					await OpenResource(r)
				);
			DownloadCommand = new Command<RequirementResourceViewModel>
				(async (r) =>
					await DownloadResource(r)
				);
			ToggleFavoriteCommand = new Command<RequirementResourceViewModel>(ToggleFavorite);
			DeleteDownloadedCommand = new Command<RequirementResourceViewModel>
				(async (r) =>
					await RemoveDownloadedAsync(r)
				);
			SortCommand = new Command<string>(SortResources);
			_translate = new TranslateExtension();
			_downloadedLabel = _translate.GetTranslation("Downloaded", _downloadedLabel);
			_notDownloadedLabel = _translate.GetTranslation("NotDownloaded", _notDownloadedLabel);
			_notDownloadableLabel = _translate.GetTranslation("NotDownloadable", _notDownloadableLabel);
			_all = _translate.GetTranslation("All", _all);
			// For each top-level category, pairs every stored copy with its version and keeps the
			// one with the highest Major, then Minor; copies in 1.4, 2.0 and 2.1 leave the 2.1
			// copy. Copies whose VersionId matches no version are dropped by the inner join. The
			// query is deferred and runs twice, for Categories and for CategoryMapping.
			var latestCategories = _categoriesRepository.Get()
				.Where(c => c.CategoryParentId == null)
				.Join(
					_versionsRepository.Get(),
					c => c.VersionId,
					v => v.VersionId,
					(c, v) => new { Category = c, Version = v }
				)
				.GroupBy(c => c.Category.Id)
				.Select(g => g.OrderByDescending(c => c.Version.Major).ThenByDescending(c => c.Version.Minor).FirstOrDefault())
				.OrderBy(c => c.Category.Code, new Helpers.SortComparer());

			// Display text maps to code; ToDictionary throws if two entries give the same display
			// text.
			Categories = latestCategories.ToDictionary(
				c => c.Category.Code + " - " + c.Category.Name,
				c => c.Category.Code
			);

			// Same newest-version selection for criteria, restricted to top-level codes starting
			// with E or M.
			var latestCriteria = _criteriaRepository.Get()
				.Where(c => c.CriterionParentId == null && (c.Code.StartsWith("E") || c.Code.StartsWith("M")))
				.Join(
					_versionsRepository.Get(),
					c => c.VersionId,
					v => v.VersionId,
					(c, v) => new { Criterion = c, Version = v }
				)
				.GroupBy(c => c.Criterion.Id)
				.Select(g => g.OrderByDescending(c => c.Version.Major).ThenByDescending(c => c.Version.Minor).FirstOrDefault())
				.OrderBy(c => c.Criterion.Code, new Helpers.SortComparer());

			Criteria = latestCriteria.ToDictionary(
				c => c.Criterion.Code + " - " + c.Criterion.Name,
				c => c.Criterion.Code
			);

			// Requirements of all orphan questionnaire structures; the mappings below reach
			// resources only through these requirements.
			var rs = _orphanQuestionnaireRepo.Get().SelectMany(c => c.Requirements);

			CategoryMapping = new Dictionary<string, IList<string>>();
			foreach (var category in latestCategories.Select(c => c.Category))
			{
				// The category itself and its dotted sub-codes, so category "E1" takes "E1.2" but not
				// "E10". rs is deferred and is queried again on each pass.
				CategoryMapping[category.Code + " - " + category.Name] = rs.Where(r => r.Category.Code == category.Code || r.Category.Code.StartsWith(category.Code + "."))
					.SelectMany(r => r.Resources.Select(rr => rr.ResourceId)).Distinct().ToList();
			}

			CriterionMapping = new Dictionary<string, IList<string>>();
			foreach (var criterion in latestCriteria.Select(c => c.Criterion))
			{
				// A requirement counts for a criterion if any of its criteria has that code or a
				// dotted sub-code of it. Distinct keeps each resource id once even when several
				// requirements share it.
				CriterionMapping[criterion.Code + " - " + criterion.Name] = rs.Where(r => r.Criteria.Any(c => c.Code == criterion.Code || c.Code.StartsWith(criterion.Code + ".")))
					.SelectMany(r => r.Resources.Select(rr => rr.ResourceId)).Distinct().ToList();
			}
		}
		/// <summary>
		/// Reloads from the repository on each navigation, replacing AllResources and the view
		/// models built earlier. Every item gets priority 0, so ordering by Priority in
		/// RefreshResources keeps repository order, since OrderBy is stable.
		/// </summary>
		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			PageTitle = _translate.GetTranslation("Resources", "Resources");
			AllResources = _resourcesRepository.Get()
				.Select(r => new RequirementResourceViewModel(
					r.Title,
					r.Link,
					r.PublishDate,
					r.Author,
					r.Description,
					r.IsDownloaded,
					r.IsFavorite,
					r.Id,
					r.Path,
					r.Type,
					_downloadedLabel,
					_notDownloadedLabel,
					_notDownloadableLabel,
					r.IsDownloadable,
					0
				)).ToList();
			// Here Resources lists every resource by title, favorites included, and the current
			// Category and Criterion are not applied; only RefreshResources with refreshAll
			// separates favorites out.
			this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.AllResources.OrderBy(r =>
				r.Title
			));
			this.Favorites = new ObservableCollection<RequirementResourceViewModel>(this.AllResources.Where(r => r.IsFavorite).OrderBy(r =>
				r.Title
			));
			// The message is sent only when there is at least one favorite.
			if (this.Favorites.Any())
			{
				MessagingCenter.Send(this, "setCurrentPage");
			}
		}
		/// <summary>
		/// Downloaded items open from their local path after a storage read permission check. When
		/// the file cannot be opened and the device has internet, the web link opens instead. Items
		/// not downloaded open the link when online or show a no-connection alert.
		/// </summary>
		private async Task OpenResource(RequirementResourceViewModel resource)
		{
			if (resource.IsDownloaded)
			{
				if (!await Utils.CheckPermissions<Permissions.StorageRead>(new Permissions.StorageRead()))
					return;
				var request = new OpenFileRequest()
				{
					File = new ReadOnlyFile(resource.Path)
				};
				var canOpenAsync = false;

				// Any exception from CanOpenAsync is swallowed and treated as cannot-open.
				try
				{
					canOpenAsync = await Launcher.CanOpenAsync(request.File.FullPath);
				}
				catch
				{ }

				if (canOpenAsync)
				{
					var errorOccurred = false;
					// An exception while opening falls back to the link only when online; offline,
					// the method ends with no alert.
					try
					{
						await Launcher.OpenAsync(request);
					}
					catch
					{
						errorOccurred = true;
					}
					if (errorOccurred && Connectivity.NetworkAccess == NetworkAccess.Internet)
						await Launcher.OpenAsync(resource.Link);
				}
				else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					await Launcher.OpenAsync(resource.Link);
				}
				else
				{
					await _pageDialogService.DisplayAlertAsync(
						"",
						_translate.GetTranslation(
							"NoInternetConnectionWarning",
							"Not able to acquire an internet connection, please try again later"
							),
						_translate.GetTranslation(
							"OK",
							"Ok"
							)
						);
				}
			}
			else if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				await Launcher.OpenAsync(resource.Link);
			}
			else
			{
				await _pageDialogService.DisplayAlertAsync(
						"",
						_translate.GetTranslation(
							"NoInternetConnectionWarning",
							"Not able to acquire an internet connection, please try again later"
							),
						_translate.GetTranslation(
							"OK",
							"Ok"
							)
						);
			}
		}

		/// <summary>
		/// Runs only when online. The service returns a flag and a string: the string is the saved
		/// file path on success and the error text shown to the user on failure.
		/// </summary>
		private async Task DownloadResource(RequirementResourceViewModel resource)
		{
			if (Connectivity.NetworkAccess == NetworkAccess.Internet)
			{
				// IsBusy is set only around the service call, so it is cleared before either alert
				// appears.
				IsBusy = true;
				var (success, resultOrMessage) = await _resourcesService.DownloadResourceAsync(resource.Id);
				IsBusy = false;
				if (!success)
				{
					await _pageDialogService.DisplayAlertAsync(
							_translate.GetTranslation(
								"Error",
								"Error"
							),
							resultOrMessage,
							_translate.GetTranslation(
								"OK",
								"Ok"
							)
						);
				}
				else
				{
					resource.IsDownloaded = true;
					resource.Path = resultOrMessage;
					// A download also marks the resource as a favorite in the view model. The
					// favorites list is rebuilt only if the item was not a favorite before, and
					// only after the alert is dismissed. Without refreshAll the item also stays in
					// Resources.
					var refreshResources = !resource.IsFavorite;
					resource.IsFavorite = true;
					await _pageDialogService.DisplayAlertAsync(
							resource.Title,
							_translate.GetTranslation(
								"ResourceDownloadedSuccessFully",
								"Resource downloaded successfully"
							),
							_translate.GetTranslation(
								"OK",
								"Ok"
							)
						);
					if (refreshResources)
						RefreshResources();
				}
			}
			else
			{
				await _pageDialogService.DisplayAlertAsync(
						_translate.GetTranslation(
							"Error",
							"Error"
						),
						_translate.GetTranslation(
							"NoInternetConnectionWarning",
							"Not able to acquire an internet connection, please try again later"
						),
						_translate.GetTranslation(
							"OK",
							"Ok"
						)
					);
			}
		}
		/// <summary>
		/// Flips the view-model flag, then stores it on the matching repository entity inside a
		/// Realm write transaction, which Realm requires for changes to managed objects. Then
		/// rebuilds Favorites only; Resources is left as it is.
		/// </summary>
		private void ToggleFavorite(RequirementResourceViewModel resource)
		{
			resource.IsFavorite = !resource.IsFavorite;
			var e = _resourcesRepository.Get().FirstOrDefault(r => r.Id == resource.Id);
			e.Realm.Write(() =>
			{
				e.IsFavorite = resource.IsFavorite;
			});
			RefreshResources();
		}

		/// <summary>
		/// Reorders the list currently shown, so an active filter stays applied; an unknown sort
		/// key leaves it unchanged. The date option named Asc sorts by PublishYear descending,
		/// giving the most recent first as its label says.
		/// </summary>
		private void SortResources(string sortParam)
		{
			if (sortParam == _sortResourceByAuthorAsc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderBy(r =>
					r.Author
				));
			else if (sortParam == _sortResourceByAuthorDesc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderByDescending(r =>
					r.Author
				));
			else if (sortParam == _sortResourceByDateAsc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderByDescending(r =>
					r.PublishYear
				));
			else if (sortParam == _sortResourceByDateDesc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderBy(r =>
					r.PublishYear
				));
			else if (sortParam == _sortResourceByTitleAsc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderBy(r =>
					r.Title
				));
			else if (sortParam == _sortResourceByTitleDesc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderByDescending(r =>
					r.Title
				));
			else if (sortParam == _sortResourceByTypeAsc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderBy(r =>
					r.Type
				));
			else if (sortParam == _sortResourceByTypeDesc)
				this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.Resources.OrderByDescending(r =>
					r.Type
				));
		}

		/// <summary>
		/// Deletes through the service, then clears the downloaded flag and path; favorite state
		/// and list membership stay as they are.
		/// </summary>
		private async Task RemoveDownloadedAsync(RequirementResourceViewModel resource)
		{
			await _resourcesService.RemoveFileAsync(resource.Id);
			resource.IsDownloaded = false;
			resource.Path = null;
		}

		/// <summary>
		/// Favorites is always rebuilt. Resources holds the non-favorites and is rebuilt only when
		/// refreshAll is true, which filter changes pass and favorite toggles and downloads do not.
		/// With no filter, items keep AllResources order via Priority; with a filter they are
		/// sorted by title.
		/// </summary>
		private void RefreshResources(bool refreshAll = false)
		{
			if (((Category ?? _all) == _all) && ((Criterion ?? _all) == _all))
			{
				if (refreshAll)
				{
					this.Resources = new ObservableCollection<RequirementResourceViewModel>(this.AllResources.Where(r => !r.IsFavorite).OrderBy(r =>
						r.Priority
					));
				}
				this.Favorites = new ObservableCollection<RequirementResourceViewModel>(this.AllResources.Where(r => r.IsFavorite).OrderBy(r =>
					r.Priority
				));
			}
			else
			{
				// Each active filter is a join against that filter's id list, which keeps
				// AllResources order and drops unmapped items; with both filters only items in
				// both lists remain. With ids 1, 2, 3, category ids [3, 1] and criterion ids [1],
				// only resource 1 is left.
				IEnumerable<RequirementResourceViewModel> resources = this.AllResources.ToList();
				if (Category != null && Category != _all)
				{
					// The indexer throws if Category is not a key of CategoryMapping; both that
					// map and the category options take their keys from the same latest
					// categories.
					resources = resources.Join(CategoryMapping[Category], r => r.Id, c => c, (r, c) => r);
				}
				if (Criterion != null && Criterion != _all)
				{
					resources = resources.Join(CriterionMapping[Criterion], r => r.Id, c => c, (r, c) => r);
				}
				if (refreshAll)
				{
					this.Resources = new ObservableCollection<RequirementResourceViewModel>(resources.Where(r => !r.IsFavorite).OrderBy(r =>
						r.Title
					));
				}
				this.Favorites = new ObservableCollection<RequirementResourceViewModel>(resources.Where(r => r.IsFavorite).OrderBy(r =>
					r.Title
				));
			}
		}
	}
}
