/*
 * Builds a navigation stack rooted at the menu page and stores a Realm configuration with schema
 * version 8 in shared settings; on start, it opens the login page modally over the menu unless the
 * saved "fezLogin" flag is true.
 */
using mibeTec.Views;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mibeTec
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
	{
		public App ()
		{
			InitializeComponent();

            MainPage = new NavigationPage(new Views.Menu());

            var c = new RealmConfiguration();
            c.SchemaVersion = 8;
            Services.Settings.RealmConfig = c;
        }

        protected override void OnStart ()
		{
            // Handle when your app starts
            if (!(Application.Current.Properties.ContainsKey("fezLogin") && (bool)Application.Current.Properties["fezLogin"]))
                Application.Current.MainPage.Navigation.PushModalAsync(new Login());
        }

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
