/*
 * Tests the location check-in against a local HttpListener standing in for the API. Each test's
 * constructor points CHECKIN_URL at that listener before building the Phone, whose constructor
 * reads it. It also fixes the location through GEOLOCATION, clears the static LocationRegisted
 * flag and hands over a bearer token; Dispose clears the token and location again. Requests are
 * taken one at a time with NextRequest and answered with a chosen status code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace FendaRex.LanvaLio
{
    public class CheckInTests : IDisposable
    {
        readonly HttpListener api = new HttpListener();
        readonly string hub = AppConstants.WebURL;
        readonly Phone phone;

        public CheckInTests()
        {
            api.Prefixes.Add("http://127.0.0.1:5081/");
            api.Start();
            Environment.SetEnvironmentVariable("CHECKIN_URL", "http://127.0.0.1:5081/users/{0}/actions");
            Environment.SetEnvironmentVariable("GEOLOCATION", "52.5,13.4");
            MainPage.LocationRegisted = false;
            phone = new Phone();
            phone.Step("token TOKEN");
        }

        public void Dispose()
        {
            MainPage.BearerToken = null;
            Environment.SetEnvironmentVariable("GEOLOCATION", null);
            api.Close();
        }

        HttpListenerContext NextRequest()
        {
            var next = api.GetContextAsync();
            // Null means nothing arrived within two seconds, which the tests expecting no check-in
            // assert.
            return next.Wait(2000) ? next.Result : null;
        }

        static void Answer(HttpListenerContext request, int status)
        {
            request.Response.StatusCode = status;
            request.Response.Close();
        }

        [Fact]
        public void ANavigationChecksInOnceWithTheBearerToken()
        {
            // German formatting would write 52,5, so the body check below shows that the
            // coordinates are sent culture-invariant.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            phone.Step(hub + "/#/a");
            phone.Step(hub + "/#/b");

            var request = NextRequest();
            Assert.Equal("/users/jane.doe@example.com/actions", request.Request.Url.AbsolutePath);
            Assert.Equal("bearer TOKEN", request.Request.Headers["Authorization"]);
            Assert.Equal("application/x-www-form-urlencoded", request.Request.ContentType);
            Assert.Equal("name=CHECK_IN&metadata.latitude=52.5&metadata.longitude=13.4",
                new StreamReader(request.Request.InputStream).ReadToEnd());
            Answer(request, 201);
            // The flag is set only after the 201 answer arrives, so it is polled for up to two
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => MainPage.LocationRegisted, 2000));

            phone.Step(hub + "/#/b");
            Assert.Null(NextRequest());
        }

        [Fact]
        public void AFailedCheckInIsTriedAgainAtTheNextNavigation()
        {
            phone.Step(hub + "/#/a");
            // A 500 leaves the flag false, and the next navigation sends the check-in again; if no
            // request comes, NextRequest gives null and Answer throws.
            Answer(NextRequest(), 500);
            Assert.False(SpinWait.SpinUntil(() => MainPage.LocationRegisted, 500));

            phone.Step(hub + "/#/b");
            Answer(NextRequest(), 201);
        }

        [Fact]
        public void NoLocationNoCheckIn()
        {
            Environment.SetEnvironmentVariable("GEOLOCATION", null);
            phone.Step(hub + "/#/a");
            Assert.Null(NextRequest());
        }
    }
}
