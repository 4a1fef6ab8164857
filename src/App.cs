/*
 * Starts the app on a MainPage inside a NavigationPage; bLogged is shared statically.
 */
using Xamarin.Forms;

namespace FendaRex.LanvaLio
{
    public class App : Application
    {
        public static bool bLogged;

        public App()
        {
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
