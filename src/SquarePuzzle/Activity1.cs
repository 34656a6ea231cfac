/*
 * Hosts the game on Android. The activity creates Game1, shows the view the game registers as a
 * service, and keeps the UI_OPTION system UI visibility flags applied through a listener.
 * Lifecycle callbacks are forwarded to the game: it pauses on focus loss, saves when hidden and is
 * disposed on destroy.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

using Microsoft.Xna.Framework;

namespace SquarePuzzle
{
    /// <summary>
    /// Because these configuration changes are listed, Android does not recreate the activity on
    /// rotation or keyboard changes, so the running game is kept.
    /// </summary>
    [Activity (Label = "One Circle"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , Theme="@style/Theme.Splash"
        , AlwaysRetainTaskState = true
        , LaunchMode = LaunchMode.SingleInstance
        , ScreenOrientation = ScreenOrientation.UserLandscape
        , ConfigurationChanges =
        ConfigChanges.Keyboard |
        ConfigChanges.KeyboardHidden |
        ConfigChanges.Orientation |
        ConfigChanges.ScreenLayout |
        ConfigChanges.ScreenSize)]

    public class Activity1 : AndroidGameActivity {
    /************* Controlador de visibilidade da StatusBar *************/
        private const int UI_OPTION = 4615;
        /// <summary>
        /// Whenever the system changes UI visibility, for example after a swipe reveals the bars,
        /// this puts the UI_OPTION flags back on the view.
        /// </summary>
        private class MyUiVisibilityChangeListener : Java.Lang.Object, View.IOnSystemUiVisibilityChangeListener 
        {
            private View targetView;

            public MyUiVisibilityChangeListener(View v) 
            {
                targetView = v;
            }

            public void OnSystemUiVisibilityChange(StatusBarVisibility v) {
                // Set visibility
                if (targetView.SystemUiVisibility != (StatusBarVisibility)UI_OPTION) {

                    // Reseta visibilidade
                    targetView.SystemUiVisibility = (StatusBarVisibility)UI_OPTION;
                }
            }
        }
    /********************************************************************/
        private Circle_puzzle.Game1 g;
        //Executa ao iniciar o activity
        protected override void OnCreate (Bundle bundle) {
            base.OnCreate (bundle);

            g = new Circle_puzzle.Game1();
            // The game must be constructed first, since the view comes from its service container.
            SetContentView((View)g.Services.GetService(typeof(View)));

            View v = (View)g.Services.GetService(typeof(View));
            v.SystemUiVisibility = (StatusBarVisibility)UI_OPTION;
            v.SetOnSystemUiVisibilityChangeListener(new MyUiVisibilityChangeListener(v));

            // An exception thrown out of Run is shown to the user in a dialog rather than ending
            // the activity.
            try {
            g.Run();
            } catch(Exception e) {ErrorMsg(e.Message);}
        }

        // Executa ao receber foco
        protected override void OnResume() {

            // The flags and a fresh listener are reapplied because the system may reset visibility
            // while the app is in the background.
            View v = (View)g.Services.GetService(typeof(View));
            v.SystemUiVisibility = (StatusBarVisibility)UI_OPTION;
            v.SetOnSystemUiVisibilityChangeListener(new MyUiVisibilityChangeListener(v));

            g.Unpause();
            base.OnResume();
        }

        // Executa ao perder o foco
        protected override void OnPause() {
            g.Pause();
            base.OnPause();
        }

        // Executa ao esconder a janela do app
        protected override void OnStop()
        {
            // Saving here covers the case where the hidden app is killed without OnDestroy being
            // called.
            g.Save();
            base.OnStop();
        }

        // Executa ao fechar o app
        protected override void OnDestroy() {
            g.Dispose();
            base.OnDestroy();
        }        

        private void ErrorMsg(string s) {
            AlertDialog alert = new AlertDialog.Builder(this).Create();
            alert.SetMessage(s);
            alert.Show();
        }   
    }
}
