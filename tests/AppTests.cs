using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FendaRex.LanvaLio
{
    public class AppTests
    {
        [Fact]
        public void StartShowsTheHubInsideANavigationPage()
        {
            var phone = new Phone();

            var page = Assert.IsType<MainPage>(Assert.IsType<NavigationPage>(phone.App.MainPage).CurrentPage);
            var view = page.FindByName<WebView>("wview");
            Assert.True(view.IsVisible);
            Assert.Equal(AppConstants.WebURL, ((UrlWebViewSource)view.Source).Url);
            Assert.True(App.bLogged);
        }
    }
}
