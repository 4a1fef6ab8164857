/*
 * Hosts a web view that loads the start address when internet access is available, and otherwise
 * shows a message grid instead. Completed navigations are recorded on a static URL stack, which
 * the back button pops to return to earlier pages. Once a bearer token is set, the next completed
 * navigation reads the device location and posts it as a CHECK_IN form to the user's endpoint;
 * this repeats on later navigations until one post succeeds. The static state is shared by every
 * MainPage instance, so a logout URL rebuilds the page and clears the history. On a home URL, back
 * shows an exit hint, and a second press within five seconds leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FendaRex.LanvaLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        #region variables
        private string WebURL = AppConstants.WebURL;

        private static string WebCurrentURL = string.Empty;
        /// <summary>
        /// Holds navigation history with the current page on top: WebViewNavigated pushes and
        /// OnBackButtonPressed pops.
        /// </summary>
        private static Stack<string> url = new Stack<string>();
        /// <summary>
        /// Holds the millisecond time of the last exit hint. It starts at 0, so the first back
        /// press on home always shows the hint.
        /// </summary>
        private long lastPress;
        /// <summary>
        /// Set just before a back navigation so the resulting Navigated event does not push the URL
        /// again.
        /// </summary>
        private static bool IsBackPressed = false;

        public static string Username = "jane.doe@example.com";
        public static string BearerToken;
        public static bool LocationRegisted = false;
        /// <summary>
        /// Stays true while RegisterLocation awaits, so navigations that overlap it do not start a
        /// second check-in.
        /// </summary>
        private static bool IsCheckingIn = false;
        #endregion

        public MainPage()
        {
            InitializeComponent();
            wview.Navigating += (sender, e) => ShowNetworkOpIndicator(true);
            wview.Navigated += (sender, e) => ShowNetworkOpIndicator(false);

            App.bLogged = true;

            // Connectivity is checked only here, when the page is constructed.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                wview.IsVisible = true;
                wview.Source = WebURL;
            }
            else
            {
                wview.IsVisible = false;
                gridMessage.IsVisible = true;
            }
        }

        #region Webview functions
        public static void WebViewNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Runs on completed navigations until one check-in succeeds, one check-in at a time.
            if (!string.IsNullOrEmpty(BearerToken) && !LocationRegisted && !IsCheckingIn)
            {
                Console.WriteLine("accesstoken received");
                RegisterLocation(BearerToken);
            }

            if (!IsBackPressed)
            {
                // For example, visiting A and then B gives the stack [B, A]. Back pops B and loads
                // A, and IsBackPressed keeps A from being pushed a second time.
                url.Push(e.Url);
            }
            WebCurrentURL = e.Url;
            IsBackPressed = false;
        }

        public static void WebViewNavigating(object sender, WebNavigatingEventArgs e)
        {
            Console.WriteLine("[Forms WebView Navigating] {0}", e.Url.ToString());

            // The URL is lowercased, so the match ignores case. Replacing the root page restarts
            // at the start address, and clearing the shared stack keeps back from returning to
            // pages seen before logout.
            if (e.Url.ToLower().Contains("/#/logout"))
            {
                Application.Current.MainPage = new NavigationPage(new MainPage());
                url.Clear();
            }
        }

        public static async void RegisterLocation(string bearerToken)
        {
            // GetGeoLocations catches every exception, so the reset after the await is always
            // reached.
            IsCheckingIn = true;
            await GetGeoLocations();
            IsCheckingIn = false;
        }

        static async Task GetGeoLocations()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                // A null location posts nothing and leaves LocationRegisted false, so the next
                // navigation tries again.
                var location = await Geolocation.GetLocationAsync(request);

                if (location != null)
                {
                    // Invariant culture keeps a decimal point, so a value is sent as "52.5" rather
                    // than "52,5" on comma locales.
                    string Latitude = location.Latitude.ToString(CultureInfo.InvariantCulture);
                    string Longitude = location.Longitude.ToString(CultureInfo.InvariantCulture);

                    if (!string.IsNullOrEmpty(Latitude) && !string.IsNullOrEmpty(Longitude))
                    {
                        await CheckInLocation(Latitude, Longitude);
                    }
                }
            }
            catch (FeatureNotSupportedException fnsEx)
            {
            }
            catch (FeatureNotEnabledException fneEx)
            {
            }
            catch (PermissionException pEx)
            {
            }
            catch (Exception ex)
            {
            }

        }
        static async Task CheckInLocation(string Latitude, string Longitude)
        {
            try
            {
                // The username fills the {0} placeholder in the template.
                string ApiUrl = string.Format(AppConstants.CheckInURL, Username);
                var url = new Uri(ApiUrl);

                var postData = new Dictionary<string, string>();
                postData.Add("name", "CHECK_IN");
                postData.Add("metadata.latitude", Latitude);
                postData.Add("metadata.longitude", Longitude);

                using (var httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", BearerToken);

                    httpClient.DefaultRequestHeaders.Add("Accept", "*/*");
                    httpClient.DefaultRequestHeaders.Add("accepts", "application/json");
                    httpClient.DefaultRequestHeaders.Add("Sec-Fetch-Mode", "cors");

                    // The pairs are sent as an urlencoded body, for example
                    // name=CHECK_IN&metadata.latitude=52.5.
                    var request = new FormUrlEncodedContent(postData);
                    var response = await httpClient.PostAsync(url, request);

                    if (response.IsSuccessStatusCode)
                    {
                        // Only a success status stops further check-ins; other statuses or
                        // exceptions leave the flag false, so the check-in is retried.
                        LocationRegisted = true;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        protected override bool OnBackButtonPressed()
        {
            if (WebCurrentURL.EndsWith("/#/home"))
            {
                long currentTime = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;

                // For example, a first press at time t gives t - 0 > 5000, so the hint shows and
                // lastPress becomes t. A press at t+3000 returns false, which leaves back handling
                // to the platform. A press at t+6000 shows the hint again.
                if (currentTime - lastPress > 5000)
                {
                    DisplayMessage();
                    lastPress = currentTime;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // With only the current page on the stack, back is consumed and nothing else
                // happens.
                if (url.Count > 1)
                {
                    // Marks the navigation started here as a back step, so WebViewNavigated does
                    // not push its URL again.
                    IsBackPressed = true;
                    url.Pop();
                    // First() on a Stack returns its top, which is the previous page once the pop
                    // is done.
                    wview.Source = url.First();
                }
            }
            // Returning true marks back as handled, so the platform's default back behaviour does
            // not run.
            return true;
        }

        private async void DisplayMessage()
        {
            await DisplayAlert(string.Empty, "Press back again to exit", "OK");
        }

        /// <summary>
        /// Shown when a navigation starts and hidden when it completes.
        /// </summary>
        private void ShowNetworkOpIndicator(bool show)
        {
            indicator.IsVisible = show;
            indicatorLayout.IsVisible = show;
            indicator.IsRunning = show;
        }
        #endregion
    }
}
