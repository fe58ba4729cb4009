/*
 * Startup tests: each sets the stored PIN settings, restarts the app through the fixture and
 * checks the first page and what is left of the PIN. With attempts at 3 the PIN stays and the
 * unlock page shows; at 4 the PIN is wiped and the welcome page shows.
 */
using System.Threading.Tasks;
using Splat;
using WelsaZa.Platform.Stubs;
using WelsaZa.Services;
using WelsaZa.Views;
using Xunit;

namespace WelsaZa.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture fixture;

        public StartTests(AppFixture fixture)
        {
            this.fixture = fixture;
        }

        private StorageService Storage => fixture.Service<StorageService>();

        [Fact]
        public async Task NewInstallShowsTheWelcomePage()
        {
            // With no PIN stored, startup shows the welcome page.
            Storage.PinCodeEnable = false;
            await fixture.Restart();

            var page = Phone.WaitForPage<WelcomePage>();
            Assert.Contains("Button: Create account", Phone.VisibleTexts(page));
        }

        [Fact]
        public async Task StoredPinShowsTheUnlockPage()
        {
            Storage.PinCodeEnable = true;
            Storage.PinCodeAuthData = "stored";
            // Three attempts recorded: the PIN stays enabled and the unlock page shows.
            Storage.PinCodeAttemp = 3;
            await fixture.Restart();

            Phone.WaitForPage<PinCodePage>();
            Assert.True(Storage.PinCodeEnable);
        }

        [Fact]
        public async Task FourWrongAttemptsWipeThePin()
        {
            Storage.PinCodeEnable = true;
            Storage.PinCodeAuthData = "stored";
            // Four attempts recorded: startup clears the flag, the stored data and the counter,
            // and shows the welcome page.
            Storage.PinCodeAttemp = 4;
            await fixture.Restart();

            Phone.WaitForPage<WelcomePage>();
            Assert.False(Storage.PinCodeEnable);
            Assert.Equal("", Storage.PinCodeAuthData);
            Assert.Equal(0, Storage.PinCodeAttemp);
        }
    }
}
