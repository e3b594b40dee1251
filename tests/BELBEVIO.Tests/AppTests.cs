using System;
using System.Linq;
using System.IO;
using BELBEVIO.Data;
using BELBEVIO.Host.Platform;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BELBEVIO.Root;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace BELBEVIO.Tests
{
    public class AppTests : IClassFixture<ApiServerFixture>
    {
        readonly ApiServerFixture server;

        public AppTests(ApiServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task EveryRegisteredPageOpensWithItsViewModelAndResources()
        {
            var run = await AppRun.Start(server.BaseUrl);
            await run.Shows<StartupViewModel>();
            var assembly = typeof(App).Assembly;
            var navigation = run.Resolve<INavigationService>();
            var uris = new[] { "/NavigationPage/LoginPage", "/UpdatePasswordPage", "/ResetPasswordPage", "/SettingsPage", "/GdprPage", "/FeatureListPage", "/NotificationPage", "/MainPage/NavigationPage/TimelinePage", "/WebPage", "/ReportViewerPage", "/AdminPage", "/StartupPage" };
            foreach (var uri in uris.Append("/ResetQuestionPage"))
            {
                var parameters = new NavigationParameters { { "Result", new ForgotPasswordResult(ForgotPasswordResponse.Success, "t", "Pet?") } };
                await run.Run(() => navigation.NavigateAsync(uri, parameters));
                foreach (var name in uri.Split('/').Skip(1))
                {
                    var page = await run.Until(() => Screen.ShownPages().FirstOrDefault(p => p.GetType().Name == name), name);
                    var viewModel = assembly.GetTypes().SingleOrDefault(t => t.Name == name.Replace("Page", "ViewModel"));
                    Assert.True(viewModel == null ? page.GetType().Assembly != assembly || page.BindingContext == null : viewModel.IsInstanceOfType(page.BindingContext), name);
                    var xaml = assembly.GetManifestResourceNames().SingleOrDefault(r => r.EndsWith("." + name + ".xaml"));
                    if (xaml == null)
                        continue;
                    using var reader = new StreamReader(assembly.GetManifestResourceStream(xaml));
                    foreach (Match key in Regex.Matches(reader.ReadToEnd(), @"\{(?:Static|Dynamic)Resource (\w+)\}"))
                        Assert.True(await run.Run(() => page.Resources.ContainsKey(key.Groups[1].Value) || Application.Current.Resources.TryGetValue(key.Groups[1].Value, out _)), $"{name}: {key.Groups[1].Value}");
                }
            }
        }
    }
}
