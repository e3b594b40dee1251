/*
 * Backs an admin screen that edits stored app settings and runs diagnostic checks. The constructor
 * copies the current settings into bindable properties, then builds commands that ask the user to
 * confirm before writing settings back, signing out or clearing the rating cache. The two boolean
 * toggles write straight through to settings via subscriptions, while the base URI and the minimum
 * days are stored only when their commands run. OnAppearing loads push channel info.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Reactive;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xamarin.Forms;
using System.Reactive.Linq;
using BELBEVIO.Device;
using BELBEVIO.Data.Impl;
using Prism.Navigation;

namespace BELBEVIO.Admin
{
	public class AdminViewModel : ViewModel
	{
		#region Variables

		readonly INotifications notifications;
		readonly ApiClientFactory apiClientFactory;
		readonly IRate rate;

		#endregion


		#region Constructors

		public AdminViewModel(
			ICoreServices core,
			INotifications notifications,
			IBiometrics biometrics,
			INavigationService navigationService,
			ApiClientFactory apiClientFactory,
			IRate rate)
        {
			this.rate = rate;
			this.notifications = notifications;
			this.apiClientFactory = apiClientFactory;

			// Settings are read once here, so later changes made elsewhere do not show up in these
			// properties.
			BaseUri = core.AppSettings.BaseApiUri;
			HasViewedIntro = core.AppSettings.HasViewedIntro;
			HasAcceptedGdpr = core.AppSettings.HasAcceptedDataPrivacy;
			MinimumDaysBeforeAskingForReview = core.AppSettings.MinimumDaysBeforeAskingForRating;

			Exit = ReactiveCommand.CreateFromTask(async () =>
			{
				if (!await core.Dialogs.Confirm("Are you sure you want to sign out and exit?"))
					return;

				await core.Profile.SignOut();
				await navigationService.Navigate("app:///NavigationPage/StartupPage");
			});

			ClearRatingCache = ReactiveCommand.CreateFromTask(async () =>
			{
				if (!await core.Dialogs.Confirm("This will reset rating/review cache", "Clear"))
					return;

				rate.ClearCache();
			});

			UpdateBaseUri = ReactiveCommand.CreateFromTask(async () =>
			{
				if (!await core.Dialogs.Confirm("This will log you out of any current session.  Are you sure?"))
					return;

				// The new URI is stored before sign-out and the factory restart, so both run after
				// the setting has changed.
				core.AppSettings.BaseApiUri = BaseUri;

				await core.Profile.SignOut();
				apiClientFactory?.Start();
				await navigationService.Navigate("app:///NavigationPage/StartupPage");
			}, this.WhenAny(x => x.BaseUri, x => Uri.TryCreate(x.GetValue(), UriKind.Absolute, out var _)));

			UpdateMinimumDays = ReactiveCommand.CreateFromTask(async () =>
			{
				// No range check is made, so any int the user enters, including zero or a negative
				// number, is stored as typed.
				core.AppSettings.MinimumDaysBeforeAskingForRating = MinimumDaysBeforeAskingForReview;

				await core.Dialogs.Alert($"Minimum number of days set to {MinimumDaysBeforeAskingForReview}");
			});

			TestAlert = ReactiveCommand.CreateFromTask(async () =>
			{
				await core.Dialogs.Alert("Test alert with some messaging and stuff like that");
				return Unit.Default;
			});

			TestConfirm = ReactiveCommand.CreateFromTask(async () =>
			{
				var result = await core.Dialogs.Confirm("Test alert with some messaging and stuff like that", "OK BUTTON", "CANCEL BUTTON");
				await core.Dialogs.Alert($"Value: {result}");
			});

			TestBiometrics = ReactiveCommand.CreateFromTask(async () =>
			{
				if (!await biometrics.IsAvailable())
				{
					await core.Dialogs.Alert("No biometrics device detected");
					return;
				}

				var result = await biometrics.Request();

				await core.Dialogs.Alert($"Result: {result}");
			});

			OpenAppSettings = ReactiveCommand.Create(notifications.OpenSettings);

			// Skip(1) drops the value WhenAnyValue emits at subscription. Without it, the value
			// just loaded from settings would be written straight back, and only later toggles
			// should persist.
			this.WhenAnyValue(x => x.HasAcceptedGdpr)
				.Skip(1)
				.Subscribe(x => core.AppSettings.HasAcceptedDataPrivacy = x);

			this.WhenAnyValue(x => x.HasViewedIntro)
				.Skip(1)
				.Subscribe(x => core.AppSettings.HasViewedIntro = x);
		}

		#endregion


		#region Bindable Properties

		[Reactive]
		public string BaseUri { get; set; }

		[Reactive]
		public int MinimumDaysBeforeAskingForReview { get; set; }

		[Reactive]
		public bool HasViewedIntro { get; set; }

		[Reactive]
		public bool HasAcceptedGdpr { get; set; }

		[Reactive]
		public string PnsChannel { get; private set; }

		#endregion


		#region Commands

		public ICommand Exit { get; }
		public ICommand ClearRatingCache { get; }
		public ICommand OpenAppSettings { get; }
		public ICommand UpdateBaseUri { get; }
		public ICommand UpdateMinimumDays { get; }
		public ICommand RunNotifications { get; }
		public ICommand TestBiometrics { get; }
		public ICommand TestAlert { get; }
		public ICommand TestConfirm { get; }

		public override async void OnAppearing()
		{
			base.OnAppearing();

			// PnsChannel is set only after the await completes, so bindings see the previous
			// value, null on first load, until then.
			PnsChannel = await notifications.GetPushInfo();
		}

		#endregion
	}
}
