/*
 * Replaces the Android renderer for every Xamarin.Forms Editor. Focusing an editor selects all of
 * its text. When the editor asks for a numeric keyboard and the device's default input method is a
 * Samsung one, the input type becomes decimal numbers.
 */
using Android.Provider;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using ExportRenderer;

[assembly: Xamarin.Forms.ExportRenderer (typeof (Xamarin.Forms.Editor), typeof (GsMobileLiteTextEditorErweiterung))]

namespace ExportRenderer
{
	public class GsMobileLiteTextEditorErweiterung : EditorRenderer
	{
		public GsMobileLiteTextEditorErweiterung (Android.Content.Context context) : base (context)
		{
		}

		protected override void OnElementChanged (ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged (e);

			// A null OldElement means the renderer is attaching for the first time, so select-all
			// on focus is set once per native control.
			if (e.OldElement == null)
			{
				Control.SetSelectAllOnFocus (true);
			}

			if (Element != null && Element.Keyboard == Keyboard.Numeric && Control != null)
			{
				bool isSamsungKeyboard = usingSamsungKeyboard ();
				if (isSamsungKeyboard)
				{
					Control.InputType = Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.ClassNumber;
				}
			}
		}

		private bool usingSamsungKeyboard ()
		{
			var context = Xamarin.Essentials.Platform.AppContext;
			// Hier wird der Name des Eingabe Systems erfasst
			string defaultInputMethod = Settings.Secure.GetString (context.ContentResolver, Settings.Secure.DefaultInputMethod);
			// The setting is lowered before the match, so "Samsung" in any casing counts. A
			// missing setting (null) counts as not Samsung, and the base renderer's input type
			// then stays.
			if (defaultInputMethod != null && defaultInputMethod.ToLower ().Contains ("samsung"))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
