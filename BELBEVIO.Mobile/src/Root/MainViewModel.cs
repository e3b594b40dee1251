/*
 * Builds the model for the app's side menu: a fixed list of entries, each pairing a localized
 * title and help text with a command, plus separate commands for privacy, terms, settings and a
 * hidden admin entry. Most commands first set IsPresented to false so the menu closes, then either
 * navigate with the Prism navigation service or open an external URI through the device service.
 * The EnterAdmin command skips that step and navigates directly. Items is built once in the
 * constructor, so its localized strings are read only at that time.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BELBEVIO.Root
{
	public class MainViewModel : ViewModel
	{
		private readonly INavigationService navigationService;
		private readonly IDeviceService device;
		private readonly ICoreServices core;

		/// <summary>
		/// Counts EnterAdmin runs for the life of this view model and is never reset, so from the
		/// eleventh tap onward every tap navigates to AdminPage again.
		/// </summary>
		private int adminTaps = 0;

		[Reactive] public bool IsPresented { get; set; }

		public ILocalize Localize => core.Localize;

		#region Fields

		public List<MenuItemViewModel> Items { get; }

		#endregion

		public ICommand Privacy { get; }

		public ICommand Terms { get; }

		public ICommand Settings { get; }

		public ICommand EnterAdmin { get; }

		#region Constructors

		public MainViewModel(INavigationService navigationService, IDeviceService device, ICoreServices core)
		{
			this.navigationService = navigationService;
			this.core = core;
			this.device = device;

			// List order is display order; separators are plain items titled "Separator" with no
			// Action.
			Items = new List<MenuItemViewModel>
			{
				NewItem("AccountTimeline", "TimelinePage"),
				NewSeparator(),
				ViewWebPageBrowser("ContactUs", core.AppSettings.ContactUsUri),
				ViewWebPageBrowser("HelpCenterFAQs", core.AppSettings.FaqUri),
				ViewWebPageBrowser("VisitBELBEVIOWebsite", core.AppSettings.BelbevioUri),
				NewSeparator(),
				NewModalItem("ChangePassword", "UpdatePasswordPage"),
				NewItem("Settings", "SettingsPage"),
				NewItem("Logout", ReactiveCommand.CreateFromTask(async () =>
				{
					var answer = await core.Dialogs.Confirm(core.Localize["LogoutQuestion"], core.Localize["YesLogout"]);

					if (answer)
					{
						IsPresented = false;
						await core.Profile.SignOut();
						await navigationService.Navigate("app:///NavigationPage/LoginPage");
					}
				}))
			};

			Privacy = WebPageCommand(core.AppSettings.PrivacyPolicyUri);
			Terms = WebPageCommand(core.AppSettings.TermsAndConditionUri);
			Settings = ReactiveCommand.CreateFromTask(async () =>
			{
				IsPresented = false;
				await navigationService.Navigate("NavigationPage/SettingsPage");
			});

			this.EnterAdmin = ReactiveCommand.CreateFromTask(async () =>
				{
					this.adminTaps++;
					// Strictly greater than 10: taps one to ten do nothing, and the eleventh
					// navigates.
					if (this.adminTaps > 10)
					{
						await navigationService.Navigate("app:///NavigationPage/AdminPage");

					}

				}
			);
		}

		#endregion

		#region Instance members

		private MenuItemViewModel NewSeparator()
		{
			return new MenuItemViewModel { Title = "Separator" };


		}

		/// <summary>
		/// Navigates modally to the bare page name, while the page-name NewItem overload prefixes
		/// the page with NavigationPage/.
		/// </summary>
		private MenuItemViewModel NewModalItem(string localeKey, string page)
			=> new MenuItemViewModel
			{
				Title = Localize[localeKey],
				Action = navigationService.NavigateModalCommand(page),
				HelpText = $"{Localize["Button"]}, {Localize["TapToActivate"]}"
			};

		private MenuItemViewModel NewItem(string localeKey, string page)
			=> new MenuItemViewModel
			{
				Title = Localize[localeKey],
				Action = navigationService.NavigateCommand($"NavigationPage/{page}"),
				HelpText = $"{Localize["Button"]}, {Localize["TapToActivate"]}"
			};

		/// <summary>
		/// External items get the TapToOpen hint instead of TapToActivate, so their help text marks
		/// them as opening outside content.
		/// </summary>
		private MenuItemViewModel NewItem(string localeKey, ICommand command, bool isExternal = false)
			=> new MenuItemViewModel
			{
				Title = Localize[localeKey],
				Action = command,
				IsExternal = isExternal,
				HelpText = $"{Localize["Button"]}, {(isExternal ? Localize["TapToOpen"] : Localize["TapToActivate"])}"
			};

		private MenuItemViewModel ViewWebPageBrowser(string localeKey, string webUrl) =>
			NewItem(localeKey, WebPageCommand(webUrl), true);

		/// <summary>
		/// The Uri is constructed when the command runs, not when it is created, so a malformed
		/// setting throws only on tap.
		/// </summary>
		private ICommand WebPageCommand(string webUrl) => ReactiveCommand.Create(() =>
		{
			this.IsPresented = false;
			this.device.OpenUri(new Uri(webUrl));
		});

		#endregion
	}

	public class MenuItemViewModel
	{
		#region Fields

		public string Title { get; set; }

		public string HelpText { get; set; }
		
		public string Icon { get; set; }

		public ICommand Action { get; set; }
		
		public bool IsExternal { get; set; }

		#endregion
	}
}
