/*
 * Base activity that apps derive their main activity from. It passes speech recognition results
 * back to IXRITRAXamarinSystemImplementation and forwards new intents to IxritraApkInstaller.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using IXRITRA.XF.Funktionen.Interfaces;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Platform = Xamarin.Essentials.Platform;
namespace IXRITRA.XF.Platform.GoogleAndroid
{
	public class IxritraMainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		protected override void OnActivityResult(int requestCode, Result resultVal, Android.Content.Intent data)
		{
			// Must match the request code used in SpracheZuText.
			if (requestCode == 52249)
			{
				//Check that the returned results are valid (i.e. no errors)
				if (resultVal == Result.Ok)
				{
					//Get the result from the returned Intent
					var result = data.GetStringArrayListExtra(Android.Speech.RecognizerIntent.ExtraResults);

					// The first entry is the best match. Storing an empty string when there is no
					// text or the result is not Ok still ends the polling loop in SpracheZuText.
					if (result.Count != 0)
					{
						IXRITRAXamarinSystemImplementation.SpracheZuTextRückgabe = result[0];
					}
					else
					{
						IXRITRAXamarinSystemImplementation.SpracheZuTextRückgabe = "";
					}
				}
				else
				{
					IXRITRAXamarinSystemImplementation.SpracheZuTextRückgabe = "";
				}
			}

			base.OnActivityResult(requestCode, resultVal, data);
		}
		protected override void OnNewIntent(Android.Content.Intent intent)
		{
			// The installer sees the intent before the base activity handles it.
			IxritraApkInstaller.OnNewIntent(intent);
			base.OnNewIntent(intent);
		}
	}
}
