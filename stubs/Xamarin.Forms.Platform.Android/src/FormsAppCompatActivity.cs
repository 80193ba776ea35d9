// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity, the renderer base types and
// ExportRendererAttribute. The activity hands the loaded application to the text screen and sends it
// start, sleep, resume and back; renderers are not created headless.
using System;
using Xamarin.Forms;
using HostSchnittstelle = global::Android.Runtime.HostSchnittstelle;

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		public static int TabLayoutResource { get; set; }

		public static int ToolbarResource { get; set; }

		private Application _application;
		private bool _gestartet;
		private bool _pausiert;

		protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		protected override void OnStart()
		{
			base.OnStart();
			_gestartet = true;
			_application?.SendStart();
		}

		/// <summary>Back from another activity (after OnPause) the app resumes.</summary>
		protected override void OnResume()
		{
			base.OnResume();
			if (_pausiert)
				_application?.SendResume();
			_pausiert = false;
		}

		/// <summary>Another activity in front (e.g. a settings page): the app sleeps.</summary>
		protected override void OnPause()
		{
			base.OnPause();
			_pausiert = true;
			_application?.SendSleep();
		}

		protected override void OnNewIntent(global::Android.Content.Intent intent)
		{
			base.OnNewIntent(intent);
		}

		protected override void OnActivityResult(int requestCode, global::Android.App.Result resultCode, global::Android.Content.Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>Back goes to the current page first; when it does not handle it, the app ends.</summary>
		public override void OnBackPressed()
		{
			if (_application?.MainPage != null && _application.MainPage.SendBackButtonPressed())
				return;
			FinishAffinity();
		}

		protected void LoadApplication(Application application)
		{
			_application = application ?? throw new ArgumentNullException(nameof(application));
			Application.Current = application;
			Textbildschirm.Aktuell.Laden(application, this);
			// A start after OnStart (e.g. once permissions are granted) starts the app at once.
			if (_gestartet)
				application.SendStart();
		}
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement)
		{
			OldElement = oldElement;
			NewElement = newElement;
		}

		public TElement OldElement { get; }

		public TElement NewElement { get; }
	}

	/// <summary>The Android edit text behind an Editor.</summary>
	public class FormsEditText : global::Java.Lang.Object
	{
		public global::Android.Text.InputTypes InputType { get; set; }

		public bool SelectAllOnFocus { get; private set; }

		public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;
	}

	public abstract class ViewRenderer<TView, TNativeView> : global::Java.Lang.Object where TView : View where TNativeView : class
	{
		protected ViewRenderer(global::Android.Content.Context context)
		{
		}

		public TView Element { get; private set; }

		public TNativeView Control { get; protected set; }

		protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
		{
		}

		/// <summary>Attaches the renderer to an element, as the platform does when it shows one.</summary>
		public void SetElement(TView element)
		{
			var alt = Element;
			Element = element;
			OnElementChanged(new ElementChangedEventArgs<TView>(alt, element));
		}
	}

	public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
	{
		public EditorRenderer(global::Android.Content.Context context) : base(context)
		{
			Control = new FormsEditText();
		}
	}

	public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
	{
		public WebViewRenderer(global::Android.Content.Context context) : base(context)
		{
			Control = new global::Android.Webkit.WebView();
		}
	}

	public class SwitchCellRenderer : global::Java.Lang.Object
	{
	}
}

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
		{
		}
	}
}
