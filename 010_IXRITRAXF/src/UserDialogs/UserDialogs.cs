using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using IXRITRA.XF.Funktionen;

namespace IXRITRA.XF.UserDialogs
{
	public enum InputType
	{
		Number,
		DecimalNumber,
	}

	public class PromptResult
	{
		public bool Ok { get; }
		public string Value { get; }

		public PromptResult(bool ok, string value)
		{
			Ok = ok;
			Value = value;
		}
	}

	public class PromptConfig
	{
		public string Title { get; set; }
		public string Text { get; set; }
		public string OkText { get; set; } = "OK";
		public string CancelText { get; set; } = "Abbruch";
		public bool IsCancellable { get; set; } = true;
		public InputType InputType { get; set; }
		public Action<PromptResult> OnAction { get; set; }
	}

	/// <summary>
	/// Alerts, confirmations, prompts and toasts of the app, shown through Xamarin.Forms' own
	/// DisplayAlert and DisplayPromptAsync on the current page (on the main thread).
	/// </summary>
	public class UserDialogs
	{
		public static UserDialogs Instance { get; } = new UserDialogs();

		static Func<object> _topActivity;

		/// <summary>
		/// Android hands in its activity; the dialogs themselves go through Xamarin.Forms.
		/// </summary>
		public static void Init(Func<object> topActivity)
		{
			_topActivity = topActivity;
		}

		static Page AktuelleSeite
		{
			get
			{
				if (Shell.Current != null && Shell.Current.CurrentPage != null)
					return Shell.Current.CurrentPage;
				return Application.Current.MainPage;
			}
		}

		public Task AlertAsync(string message, string title = null, string okText = null)
		{
			return Device.InvokeOnMainThreadAsync(() => AktuelleSeite.DisplayAlert(title, message, okText ?? "OK"));
		}

		public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
		{
			return Device.InvokeOnMainThreadAsync(() => AktuelleSeite.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Abbruch"));
		}

		/// <summary>
		/// Shows the prompt and calls config.OnAction with the answer; a cancelled prompt gives
		/// Ok false.
		/// </summary>
		public void Prompt(PromptConfig config)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Both input types the app asks for are numbers.
				string antwort = await AktuelleSeite.DisplayPromptAsync(config.Title, null, config.OkText, config.IsCancellable ? config.CancelText : null, null, -1, Keyboard.Numeric, config.Text ?? string.Empty);
				config.OnAction?.Invoke(new PromptResult(antwort != null, antwort));
			});
		}

		public void Toast(string message, TimeSpan dauer)
		{
			Anwendung.Toast(message);
		}
	}
}
