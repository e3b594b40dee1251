using System.Threading.Tasks;
using BELBEVIO.Host;
using Xunit;

namespace BELBEVIO.Tests
{
    /// <summary>
    /// The host's console, as a user drives the app with it.
    /// </summary>
    public class HostTests : IClassFixture<ApiServerFixture>
    {
        readonly ApiServerFixture server;

        public HostTests(ApiServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task ConsolePrintsTheScreenAndRunsTheUsersCommands()
        {
            var run = await AppRun.Start(server.BaseUrl);
            var phone = new Phone(run.Loop, run.Platform.Notifications);
            phone.Settle();
            Assert.Contains("== LoginPage", phone.Show());
            Assert.Contains("Log in [disabled]", phone.Execute("type Email amelia.hart@example.com"));
            Assert.Contains("No network connection", phone.Execute("network off"));
            phone.Execute("network on");
            var screen = phone.Execute("type Password Complete2024");
            Assert.Contains("Log in\n", screen.Replace("\r", ""));
            Assert.Contains(await run.Localized("BiometricsConfirmation"), phone.Execute("tap Log in"));
            Assert.Contains("== NotificationPage", phone.Execute("tap Maybe later"));
            phone.Execute("tap Maybe later");
            // The timeline waits a second before its welcome, long enough for the loop to look idle.
            await run.Timeline();
            Assert.Contains("Welcome, Amelia Hart", phone.Show());
        }
    }
}
