using System;
using System.Linq;
using System.Threading.Tasks;

using IXRITRA.XF.Controls;

using Xamarin.Forms;

using Xunit;

namespace NorbeTiaLT.Tests.XF
{
	[Collection("Xamarin.Forms headless")]
	public class XFTests
	{
		static XFTests()
		{
			// Headless Xamarin.Forms as the start sets it up (host stand-in).
			Forms.Init(null, null);
		}

		static GsStandardShell ShellMitStartseite()
		{
			var shell = new GsStandardShell();
			shell.Items.Add(new ShellContent() { Route = "start", Content = new ContentPage() { Title = "Start" } });
			Application.Current = new Application() { MainPage = shell };
			return shell;
		}

		[Fact]
		public async Task ShowDialogAsync_öffnet_die_Seite_und_liefert_ihr_DialogResult()
		{
			var shell = ShellMitStartseite();
			var dialog = new GsStandardContentPage() { Title = "Dialog" };

			Task<bool> ergebnis = dialog.ShowDialogAsync();

			Assert.False(ergebnis.IsCompleted);
			Assert.Same(dialog, shell.Navigation.NavigationStack.Last());
			dialog.DialogResult = true;
			Assert.True(await ergebnis);
			Assert.DoesNotContain(dialog, shell.Navigation.NavigationStack);
		}

		[Fact]
		public async Task ShowDialogAsync_zurück_gibt_false()
		{
			var shell = ShellMitStartseite();
			var dialog = new GsStandardContentPage();

			Task<bool> ergebnis = dialog.ShowDialogAsync();
			await shell.GoToAsync("..");

			Assert.False(await ergebnis);
			Assert.DoesNotContain(dialog, shell.Navigation.NavigationStack);
		}

		[Fact]
		public async Task GsButton_langer_Druck_führt_LongPressCommand_aus()
		{
			var button = new GsButton();
			int lang = 0, kurz = 0;
			button.LongPressCommand = new Command(() => lang++);
			button.Clicked += (s, e) => kurz++;
			IButtonController c = button;

			c.SendPressed(); c.SendReleased(); c.SendClicked();
			c.SendPressed(); await Task.Delay(600); c.SendReleased(); c.SendClicked();

			Assert.Equal(1, kurz);
			Assert.Equal(1, lang);
		}
	}
}
