using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaRex.LanvaLio
{
    public class AppTests
    {
        readonly Phone phone = new Phone();
        readonly string hub = AppConstants.WebURL;

        [Fact]
        public void StartShowsTheHubInsideANavigationPage()
        {
            var page = Assert.IsType<MainPage>(Assert.IsType<NavigationPage>(phone.App.MainPage).CurrentPage);
            var view = page.FindByName<WebView>("wview");
            Assert.True(view.IsVisible);
            Assert.Equal(hub, ((UrlWebViewSource)view.Source).Url);
            Assert.True(App.bLogged);
        }

        [Fact]
        public void BackGoesOnePageBackAndDoesNotPushItAgain()
        {
            // Logout then back leaves a fresh page on the hub, so the history below holds just
            // /#/a and /#/b above it.
            phone.Step(hub + "/#/logout");
            phone.Step("back");
            phone.Step(hub + "/#/a");
            phone.Step(hub + "/#/b");

            phone.Step("back");
            Assert.Equal("shows " + hub + "/#/a", phone.Screen);
            phone.Step("back");
            Assert.Equal("shows " + hub, phone.Screen);
        }

        [Fact]
        public void OnHomeFirstBackWarnsAndSecondLeaves()
        {
            phone.Step(hub + "/#/home");
            phone.Step("back");
            Assert.Equal("Press back again to exit", phone.Alert);
            Assert.Equal("shows " + hub + "/#/home", phone.Screen);

            // The warning from the first back still counts: after /#/y and back to home, one more
            // back leaves without a new alert.
            phone.Step(hub + "/#/y");
            phone.Step("back");
            Assert.Equal("shows " + hub + "/#/home", phone.Screen);
            phone.Step("back");
            Assert.True(phone.Left);
        }

        [Fact]
        public void LogoutStartsAFreshPageWithAnEmptyHistory()
        {
            var before = phone.App.MainPage;
            phone.Step(hub + "/#/a");
            phone.Step(hub + "/#/logout");

            Assert.NotSame(before, phone.App.MainPage);
            Assert.IsType<MainPage>(((NavigationPage)phone.App.MainPage).CurrentPage);
            Assert.Equal("shows " + hub, phone.Screen);
            phone.Step("back");
            Assert.Equal("shows " + hub, phone.Screen);
        }

        [Fact]
        public void IndicatorShowsWhileAPageLoads()
        {
            var page = ((NavigationPage)phone.App.MainPage).CurrentPage;
            var indicator = page.FindByName<ActivityIndicator>("indicator");
            var shownWhileLoading = false;
            // Navigating is raised at once inside Load, and Navigated only when Run drains the
            // queue, so this handler, added after the page's own, sees the indicator mid-load.
            page.FindByName<WebView>("wview").Navigating += (sender, e) => shownWhileLoading = indicator.IsVisible;

            phone.Step(hub + "/#/a");
            Assert.True(shownWhileLoading);
            Assert.False(indicator.IsVisible);
        }
    }
}
