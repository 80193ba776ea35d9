// Part of the Xamarin.Forms.Platform.Android stand-in: the text screen that takes the place of the phone's
// display. It shows the current page as text with its visible elements numbered, or the open dialog
// (DisplayAlert, DisplayActionSheet, DisplayPromptAsync, Android dialogs, file questions), and carries out
// the user's typed touches: tap N, text N VALUE, back, answer TEXT, shot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using HostSchnittstelle = global::Android.Runtime.HostSchnittstelle;

namespace Xamarin.Forms.Platform.Android
{
	public sealed class Textbildschirm
	{
		private sealed class Dialog
		{
			public string Titel;
			public string Text;
			public string[] Knöpfe;
			public bool Eingabe;
			public TaskCompletionSource<string> Antwort = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
		}

		private sealed class Eintrag
		{
			public Element Element;
			public object Item;
			public Element ItemsView;
			public ToolbarItem Werkzeug;
			public SearchHandler Suche;
			public Shell Flyout;
			public Element FlyoutEintrag;
		}

		private readonly List<Dialog> _dialoge = new List<Dialog>();
		private readonly List<string> _meldungen = new List<string>();
		private readonly List<Eintrag> _einträge = new List<Eintrag>();
		private global::Android.App.Activity _activity;
		private Page _gezeigt;
		private bool _angemeldet;

		public static Textbildschirm Aktuell { get; } = new Textbildschirm();

		/// <summary>Pixel size of the screen in device-independent units (1080 x 2400 px at 2.625).</summary>
		public static Size Bildschirmgröße => new Size(1080 / 2.625, 2400 / 2.625);

		/// <summary>Takes over the host hooks and the Xamarin.Forms dialog messages.</summary>
		internal void Anmelden()
		{
			if (_angemeldet)
				return;
			_angemeldet = true;
			HostSchnittstelle.Melden = Melden;
			HostSchnittstelle.Erfragen = frage => Öffnen(new Dialog { Titel = frage, Eingabe = true });
			HostSchnittstelle.Auswählen = (titel, text, knöpfe) => Öffnen(new Dialog { Titel = titel, Text = text, Knöpfe = knöpfe });
			MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (seite, a) =>
			{
				var knöpfe = new[] { a.Accept, a.Cancel }.Where(k => k != null).ToArray();
				Öffnen(new Dialog { Titel = a.Title, Text = a.Message, Knöpfe = knöpfe })
					.ContinueWith(t => a.SetResult(t.Result != null && t.Result == a.Accept));
			});
			MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (seite, a) =>
			{
				var knöpfe = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(k => k != null).ToArray();
				Öffnen(new Dialog { Titel = a.Title, Knöpfe = knöpfe })
					.ContinueWith(t => a.SetResult(t.Result ?? a.Cancel));
			});
			MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (seite, a) =>
			{
				string text = a.Message + (string.IsNullOrEmpty(a.InitialValue) ? string.Empty : " [" + a.InitialValue + "]");
				Öffnen(new Dialog { Titel = a.Title, Text = text, Eingabe = true })
					.ContinueWith(t => a.SetResult(t.Result));
			});
		}

		internal void Laden(Application application, global::Android.App.Activity activity)
		{
			_activity = activity;
			_gezeigt = null;
			application.DescendantAdded += (s, e) =>
			{
				if (e.Element is VisualElement v)
					v.IsPlatformEnabled = true;
			};
			Aktivieren(application.MainPage);
		}

		private void Melden(string text)
		{
			lock (_meldungen)
				_meldungen.Add(text);
		}

		private Task<string> Öffnen(Dialog dialog)
		{
			lock (_dialoge)
				_dialoge.Add(dialog);
			return dialog.Antwort.Task;
		}

		/// <summary>The lines shown since the last call (toasts, notifications, shared files, ...).</summary>
		public List<string> MeldungenHolen()
		{
			lock (_meldungen)
			{
				var liste = _meldungen.ToList();
				_meldungen.Clear();
				return liste;
			}
		}

		public bool DialogOffen
		{
			get
			{
				lock (_dialoge)
					return _dialoge.Count > 0;
			}
		}

		/// <summary>The page on show: the top modal page, else the main page's current page.</summary>
		public static Page AktuelleSeite()
		{
			Page seite = Application.Current?.MainPage;
			if (seite == null)
				return null;
			if (seite.Navigation.ModalStack.Count > 0)
				seite = seite.Navigation.ModalStack.Last();
			while (true)
			{
				Page innen = seite switch
				{
					Shell shell => shell.CurrentPage ?? ((IShellContentController)shell.CurrentItem?.CurrentItem?.CurrentItem)?.GetOrCreateContent(),
					NavigationPage navigation => navigation.CurrentPage,
					TabbedPage tabs => tabs.CurrentPage,
					CarouselPage karussell => karussell.CurrentPage,
					FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail,
					_ => null,
				};
				if (innen == null || innen == seite)
					return seite;
				seite = innen;
			}
		}

		private static void Aktivieren(Element element)
		{
			if (element == null)
				return;
			if (element is VisualElement v)
				v.IsPlatformEnabled = true;
			foreach (var kind in ((IElementController)element).LogicalChildren)
				Aktivieren(kind);
			if (element is Shell shell)
			{
				foreach (var item in shell.Items)
					foreach (var section in item.Items)
						foreach (var inhalt in section.Items)
							Aktivieren(((IShellContentController)inhalt).Page);
			}
		}

		/// <summary>
		/// Runs on the UI thread: a page newly on show is enabled and laid out on the screen's size and gets
		/// Appearing, the page it replaces Disappearing, as the platform does.
		/// </summary>
		public void Prüfen()
		{
			Page seite = AktuelleSeite();
			if (seite == null || seite == _gezeigt)
				return;
			Page alt = _gezeigt;
			_gezeigt = seite;
			for (Element e = seite; e != null; e = e.Parent)
				if (e is VisualElement v)
					v.IsPlatformEnabled = true;
			Aktivieren(seite);
			try
			{
				seite.Layout(new Rectangle(Point.Zero, Bildschirmgröße));
			}
			catch (Exception ex)
			{
				Melden("Layout: " + ex.Message);
			}
			alt?.SendDisappearing();
			seite.SendAppearing();
		}

		/// <summary>Runs on the UI thread: the screen as text.</summary>
		public string Zeichnen()
		{
			Prüfen();
			var sb = new StringBuilder();
			_einträge.Clear();
			Dialog dialog;
			lock (_dialoge)
				dialog = _dialoge.FirstOrDefault();
			if (dialog != null)
			{
				sb.AppendLine("== " + (dialog.Eingabe ? "Eingabe" : "Dialog") + ": " + dialog.Titel + " ==");
				if (!string.IsNullOrEmpty(dialog.Text))
					sb.AppendLine(dialog.Text);
				if (dialog.Eingabe)
					sb.AppendLine("(answer TEXT; answer ohne Text bricht ab)");
				else
					for (int i = 0; i < dialog.Knöpfe.Length; i++)
						sb.AppendLine($"  {i + 1}: {dialog.Knöpfe[i]}");
				return sb.ToString();
			}
			Page seite = AktuelleSeite();
			if (seite == null)
				return "(keine Seite)" + Environment.NewLine;
			if (FlyoutZeichnen(sb))
				return sb.ToString();
			// A tab's or carousel's page shows the title and toolbar of the page around it too.
			Page rahmen = seite.Parent is TabbedPage || seite.Parent is CarouselPage ? (Page)seite.Parent : seite;
			string titel = string.IsNullOrEmpty(seite.Title) ? rahmen.Title : seite.Title;
			sb.AppendLine("== " + (string.IsNullOrEmpty(titel) ? seite.GetType().Name : titel) + " ==");
			foreach (var werkzeug in (rahmen != seite ? rahmen.ToolbarItems : Enumerable.Empty<ToolbarItem>()).Concat(seite.ToolbarItems))
			{
				_einträge.Add(new Eintrag { Werkzeug = werkzeug });
				sb.AppendLine($"{_einträge.Count}: [Menü] {(string.IsNullOrEmpty(werkzeug.Text) ? (werkzeug.IconImageSource as FileImageSource)?.File : werkzeug.Text)}");
			}
			// The tabs of a tabbed page, the pages of a carousel (swiped on a device): tap N shows that page.
			if (rahmen != seite)
			{
				var blätter = ((IElementController)rahmen).LogicalChildren.OfType<Page>().ToList();
				foreach (Page blatt in blätter)
				{
					_einträge.Add(new Eintrag { Element = blatt });
					sb.AppendLine($"{_einträge.Count}: [{(rahmen is TabbedPage ? "Reiter" : "Seite")}] {(string.IsNullOrEmpty(blatt.Title) ? (blätter.IndexOf(blatt) + 1).ToString() : blatt.Title)}");
				}
			}
			// The page's Shell search box (in the title bar on a device): text N WERT searches.
			SearchHandler suche = Shell.GetSearchHandler(seite);
			if (suche != null && suche.IsSearchEnabled && suche.SearchBoxVisibility != SearchBoxVisibility.Hidden)
			{
				_einträge.Add(new Eintrag { Suche = suche });
				sb.AppendLine($"{_einträge.Count}: [Suche] {(string.IsNullOrEmpty(suche.Query) ? "(" + suche.Placeholder + ")" : suche.Query)}");
			}
			// An open popup (a view with IsOpen) covers the page, wherever it sits (also in a hidden container).
			Element popup = Nachfahren(seite, true).FirstOrDefault(e => Lesen(e, "IsOpen") is bool offen && offen);
			Schreiben(popup != null ? Inhalt(popup) : seite, sb, 0, popup != null, false);
			if (popup == null)
				FlyoutAnbieten(sb);
			return sb.ToString();
		}

		private static Element Inhalt(Element popup) => Lesen(popup, "Content") as Element ?? popup;

		private static IEnumerable<Element> Nachfahren(Element element, bool auchVerborgene = false)
		{
			foreach (var kind in ((IElementController)element).LogicalChildren)
			{
				if (kind is VisualElement v && !v.IsVisible && !auchVerborgene)
					continue;
				yield return kind;
				foreach (var enkel in Nachfahren(kind, auchVerborgene))
					yield return enkel;
			}
		}

		private static object Lesen(object o, string eigenschaft)
		{
			var p = o.GetType().GetProperty(eigenschaft, BindingFlags.Public | BindingFlags.Instance);
			return p != null && p.GetIndexParameters().Length == 0 ? p.GetValue(o) : null;
		}

		/// <summary>Inside a tappable view its labels are already in its line: only controls are listed.</summary>
		private void Schreiben(Element element, StringBuilder sb, int tiefe, bool imPopup, bool ohneLabels)
		{
			foreach (var kind in ((IElementController)element).LogicalChildren)
			{
				if (kind is VisualElement v && !v.IsVisible)
					continue;
				// Closed popups are not on show.
				if (!imPopup && Lesen(kind, "IsOpen") is bool offen && !offen)
					continue;
				string zeile = ohneLabels && kind is Label ? null : Beschreiben(kind);
				if (zeile != null)
				{
					_einträge.Add(new Eintrag { Element = kind });
					sb.AppendLine($"{new string(' ', tiefe * 2)}{_einträge.Count}: {zeile}");
				}
				// Xamarin.Forms' own lists have no item views headless: their items are listed from the template.
				if ((kind is ItemsView || kind is ListView) && Lesen(kind, "ItemsSource") is IEnumerable items)
				{
					ItemsSchreiben(kind, items, sb, tiefe + 1);
					continue;
				}
				// A table's cells: text and switch cells are lines of their own, a view cell shows its view.
				if (kind is TableView tabelle)
				{
					foreach (TableSection abschnitt in tabelle.Root)
						foreach (Cell zelle in abschnitt)
						{
							string z = zelle is SwitchCell sc ? "[Schalter] " + sc.Text + ": " + (sc.On ? "an" : "aus")
								: zelle is EntryCell ec ? "[Eingabe] " + ec.Label + ": " + (string.IsNullOrEmpty(ec.Text) ? "(" + ec.Placeholder + ")" : ec.Text)
								: zelle is TextCell tc ? "[Zelle] " + string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrWhiteSpace(t))) : null;
							if (z != null)
							{
								_einträge.Add(new Eintrag { Element = zelle });
								sb.AppendLine($"{new string(' ', tiefe * 2)}{_einträge.Count}: {z}");
							}
							else
								Schreiben(zelle, sb, tiefe, imPopup, ohneLabels);
						}
					continue;
				}
				bool tippbar = kind is View tv && tv.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
				Schreiben(kind, sb, zeile != null ? tiefe + 1 : tiefe, imPopup, ohneLabels || tippbar);
			}
		}

		private static string Beschreiben(Element e)
		{
			switch (e)
			{
				case Label l:
					string text = l.Text ?? l.FormattedText?.ToString();
					return string.IsNullOrWhiteSpace(text) ? null : text;
				case Button b:
					return "[Knopf] " + (string.IsNullOrEmpty(b.Text) ? (b.ImageSource as FileImageSource)?.File : b.Text);
				case ImageButton _:
					return "[Bildknopf]";
				case SearchBar s:
					return "[Suche] " + (string.IsNullOrEmpty(s.Text) ? "(" + s.Placeholder + ")" : s.Text);
				case Entry en:
					return "[Eingabe] " + (string.IsNullOrEmpty(en.Text) ? "(" + en.Placeholder + ")" : (en.IsPassword ? "****" : en.Text));
				case Editor ed:
					return "[Text] " + (string.IsNullOrEmpty(ed.Text) ? "(" + ed.Placeholder + ")" : ed.Text);
				case Switch sw:
					return "[Schalter] " + (sw.IsToggled ? "an" : "aus");
				case CheckBox cb:
					return "[Haken] " + (cb.IsChecked ? "an" : "aus");
				case RadioButton rb:
					return "[Option] " + rb.Content + " " + (rb.IsChecked ? "(x)" : "( )");
				case Picker p:
					return "[Auswahl] " + p.Title + ": " + (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-")
						+ " {" + string.Join(" | ", p.Items) + "}";
				case DatePicker d:
					return "[Datum] " + d.Date.ToString("d", CultureInfo.CurrentCulture);
				case TimePicker t:
					return "[Zeit] " + t.Time;
				case Slider sl:
					return "[Regler] " + sl.Value.ToString(CultureInfo.CurrentCulture);
				case Stepper st:
					return "[Stufen] " + st.Value.ToString(CultureInfo.CurrentCulture);
				case View v when v.GetType().Name == "SKCanvasView":
					return "[Grafik] " + v.GetType().Name;
				case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
					// labels by their text, pictures by their source (as icon buttons)
					return "[Tippbar] " + string.Join(" ", new Element[] { v }.Concat(Nachfahren(v))
						.Select(x => x is Label l ? l.Text : ((x as Image)?.Source as FileImageSource)?.File).Where(t => !string.IsNullOrWhiteSpace(t)));
				default:
					return null;
			}
		}

		private void ItemsSchreiben(Element liste, IEnumerable items, StringBuilder sb, int tiefe)
		{
			int anzahl = 0;
			foreach (object item in items)
			{
				if (item is IEnumerable gruppe && !(item is string) && Lesen(liste, "IsGrouped") is bool g && g)
				{
					foreach (object inner in gruppe)
						ItemSchreiben(liste, inner, sb, tiefe, ref anzahl);
					continue;
				}
				ItemSchreiben(liste, item, sb, tiefe, ref anzahl);
			}
			if (anzahl == 0)
				sb.AppendLine(new string(' ', tiefe * 2) + "(leer)");
			else if (anzahl > 50)
				sb.AppendLine(new string(' ', tiefe * 2) + $"... ({anzahl - 50} weitere)");
		}

		private void ItemSchreiben(Element liste, object item, StringBuilder sb, int tiefe, ref int anzahl)
		{
			anzahl++;
			if (anzahl > 50)
				return;
			_einträge.Add(new Eintrag { Item = item, ItemsView = liste });
			sb.AppendLine($"{new string(' ', tiefe * 2)}{_einträge.Count}: • {ItemText(liste, item, out Element inhalt)}");
			// The ticks and switches of the view made for the item (bound to it) are listed under it: tap N toggles them.
			Element wurzel = inhalt is ViewCell vc ? vc.View : inhalt;
			if (wurzel != null)
				foreach (var schalter in Nachfahren(wurzel).Where(e => e is CheckBox || e is Switch))
				{
					_einträge.Add(new Eintrag { Element = schalter });
					sb.AppendLine($"{new string(' ', (tiefe + 1) * 2)}{_einträge.Count}: {Beschreiben(schalter)}");
				}
		}

		/// <summary>The item as its template shows it: the texts of the template's labels and cells.</summary>
		private static string ItemText(Element liste, object item, out Element inhalt)
		{
			inhalt = null;
			try
			{
				inhalt = ItemInhalt(liste, item);
				if (inhalt != null)
				{
					var texte = new List<string>();
					if (inhalt is TextCell tc)
						texte.AddRange(new[] { tc.Text, tc.Detail });
					Element wurzel = inhalt is ViewCell vc ? vc.View : inhalt;
					if (wurzel is Label wl)
						texte.Add(wl.Text);
					if (wurzel != null)
						texte.AddRange(Nachfahren(wurzel).OfType<Label>().Select(l => l.Text));
					string text = string.Join(" | ", texte.Where(t => !string.IsNullOrWhiteSpace(t)));
					if (text.Length > 0)
						return text;
				}
			}
			catch (Exception)
			{
			}
			return item?.ToString();
		}

		private static Element ItemInhalt(Element liste, object item)
		{
			var vorlage = Lesen(liste, "ItemTemplate") as DataTemplate;
			if (vorlage is DataTemplateSelector auswahl)
				vorlage = auswahl.SelectTemplate(item, liste);
			if (vorlage == null)
				return null;
			var inhalt = vorlage.CreateContent() as Element;
			if (inhalt == null)
				return null;
			inhalt.Parent = liste;
			inhalt.BindingContext = item;
			return inhalt;
		}

		/// <summary>Runs on the UI thread: one typed line; the answer is an error text or null.</summary>
		public string Ausführen(string zeile)
		{
			string[] teile = zeile.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (teile.Length == 0)
				return null;
			switch (teile[0])
			{
				case "answer":
					return Antworten(zeile.Trim().Length > 6 ? zeile.Trim().Substring(7) : string.Empty);
				case "back":
					if (DialogOffen)
						return Antworten(string.Empty);
					if (FlyoutSchließen())
						return null;
					_activity?.OnBackPressed();
					return null;
				case "tap":
					if (teile.Length < 2 || !int.TryParse(teile[1], out int nr) || nr < 1 || nr > _einträge.Count)
						return "Keine Nummer auf dem Schirm: " + zeile;
					if (DialogOffen)
						return "Erst den Dialog beantworten (answer)";
					return Tippen(_einträge[nr - 1]);
				case "text":
					if (teile.Length < 2 || !int.TryParse(teile[1], out int nummer) || nummer < 1 || nummer > _einträge.Count)
						return "Keine Nummer auf dem Schirm: " + zeile;
					if (DialogOffen)
						return "Erst den Dialog beantworten (answer)";
					if (_einträge[nummer - 1].Suche is SearchHandler such)
					{
						such.Query = teile.Length > 2 ? teile[2] : string.Empty;
						((ISearchHandlerController)such).QueryConfirmed();
						return null;
					}
					return Eingeben(_einträge[nummer - 1].Element, teile.Length > 2 ? teile[2] : string.Empty);
				case "shot":
					return Aufnehmen();
				default:
					return "Unbekannt: " + teile[0] + " (tap N, text N WERT, back, answer TEXT, shot, quit)";
			}
		}

		private string Antworten(string text)
		{
			Dialog dialog;
			lock (_dialoge)
				dialog = _dialoge.FirstOrDefault();
			if (dialog == null)
				return "Kein Dialog offen";
			string antwort;
			if (dialog.Eingabe)
				antwort = text.Length == 0 ? null : text;
			else if (text.Length == 0)
				antwort = null;
			else if (int.TryParse(text, out int nr) && nr >= 1 && nr <= dialog.Knöpfe.Length)
				antwort = dialog.Knöpfe[nr - 1];
			else
			{
				antwort = dialog.Knöpfe.FirstOrDefault(k => string.Equals(k, text, StringComparison.OrdinalIgnoreCase));
				if (antwort == null)
					return "Keine Antwort dieses Dialogs: " + text;
			}
			lock (_dialoge)
				_dialoge.Remove(dialog);
			dialog.Antwort.TrySetResult(antwort);
			return null;
		}

		private string Tippen(Eintrag eintrag)
		{
			if (eintrag.Flyout != null)
				return FlyoutTippen(eintrag);
			if (eintrag.Werkzeug != null)
			{
				((IMenuItemController)eintrag.Werkzeug).Activate();
				return null;
			}
			if (eintrag.ItemsView != null)
				return ItemTippen(eintrag.ItemsView, eintrag.Item);
			switch (eintrag.Element)
			{
				case Button b:
					((IButtonController)b).SendPressed();
					((IButtonController)b).SendReleased();
					((IButtonController)b).SendClicked();
					return null;
				case ImageButton ib:
					((IButtonController)ib).SendPressed();
					((IButtonController)ib).SendReleased();
					((IButtonController)ib).SendClicked();
					return null;
				case Switch sw:
					sw.IsToggled = !sw.IsToggled;
					return null;
				case CheckBox cb:
					cb.IsChecked = !cb.IsChecked;
					return null;
				case RadioButton rb:
					rb.IsChecked = true;
					return null;
				case Picker p:
					Öffnen(new Dialog { Titel = p.Title, Knöpfe = p.Items.ToArray() }).ContinueWith(t =>
					{
						if (t.Result != null)
							HostSchnittstelle.AufUiThread(() => p.SelectedIndex = p.Items.IndexOf(t.Result));
					});
					return null;
				case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
					GestenAuslösen(v);
					return null;
				case SwitchCell sc:
					sc.On = !sc.On;
					return null;
				case TextCell tc:
					typeof(Cell).GetMethod("OnTapped", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(tc, null);
					return null;
				case Page reiter when reiter.Parent is TabbedPage tabs:
					tabs.CurrentPage = reiter;
					return null;
				case ContentPage blatt when blatt.Parent is CarouselPage karussell:
					karussell.CurrentPage = blatt;
					return null;
				default:
					return "Nicht tippbar; für Eingaben: text N WERT";
			}
		}

		private static bool GestenAuslösen(View v)
		{
			bool ausgelöst = false;
			foreach (var geste in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
			{
				typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					?.Invoke(geste, new object[] { v });
				ausgelöst = true;
			}
			return ausgelöst;
		}

		/// <summary>A list item: its template's tap gesture if it has one, else the item becomes selected.</summary>
		private static string ItemTippen(Element liste, object item)
		{
			Element inhalt = ItemInhalt(liste, item);
			Element wurzel = inhalt is ViewCell vc ? vc.View : inhalt;
			if (wurzel is View wv && GestenAuslösen(wv))
				return null;
			if (wurzel != null)
				foreach (var v in Nachfahren(wurzel).OfType<View>())
					if (GestenAuslösen(v))
						return null;
			if (liste is ListView lv)
			{
				var items = lv.ItemsSource.Cast<object>().ToList();
				lv.SelectedItem = item;
				lv.NotifyRowTapped(items.IndexOf(item), inhalt as Cell);
				return null;
			}
			var auswahl = liste.GetType().GetProperty("SelectedItem");
			if (auswahl != null && auswahl.CanWrite)
			{
				auswahl.SetValue(liste, item);
				return null;
			}
			return "Eintrag nicht tippbar";
		}

		private static string Eingeben(Element element, string wert)
		{
			switch (element)
			{
				case SearchBar s:
					s.Text = wert;
					s.OnSearchButtonPressed();
					return null;
				case Entry en:
					en.Text = wert;
					((IEntryController)en).SendCompleted();
					return null;
				case Editor ed:
					ed.Text = wert;
					((IEditorController)ed).SendCompleted();
					return null;
				case EntryCell ec:
					ec.Text = wert;
					ec.SendCompleted();
					return null;
				case Picker p:
					int index = int.TryParse(wert, out int nr) && nr >= 1 && nr <= p.Items.Count ? nr - 1 : p.Items.IndexOf(wert);
					if (index < 0)
						return "Kein Eintrag: " + wert;
					p.SelectedIndex = index;
					return null;
				case DatePicker d:
					d.Date = DateTime.Parse(wert, CultureInfo.CurrentCulture);
					return null;
				case TimePicker t:
					t.Time = TimeSpan.Parse(wert, CultureInfo.CurrentCulture);
					return null;
				case Slider sl:
					sl.Value = double.Parse(wert, CultureInfo.CurrentCulture);
					return null;
				case Stepper st:
					st.Value = double.Parse(wert, CultureInfo.CurrentCulture);
					return null;
				default:
					return "Keine Eingabe möglich";
			}
		}

		/// <summary>The Shell whose flyout the page on show can open (Android's menu button), else null.</summary>
		private static Shell FlyoutShell() =>
			Application.Current?.MainPage is Shell shell && shell.Navigation.ModalStack.Count == 0 && shell.FlyoutBehavior == FlyoutBehavior.Flyout ? shell : null;

		/// <summary>The menu button's entry that opens the flyout (last, so the page's numbers stay).</summary>
		private void FlyoutAnbieten(StringBuilder sb)
		{
			Shell shell = FlyoutShell();
			if (shell == null)
				return;
			_einträge.Add(new Eintrag { Flyout = shell });
			sb.AppendLine($"{_einträge.Count}: [Menü] Flyout");
		}

		/// <summary>An open flyout covers the page: the header's views, the flyout items, the footer's views.</summary>
		private bool FlyoutZeichnen(StringBuilder sb)
		{
			Shell shell = FlyoutShell();
			if (shell == null || !shell.FlyoutIsPresented)
				return false;
			var steuerung = (IShellController)shell;
			sb.AppendLine("== Flyout: " + shell.Title + " ==");
			if (steuerung.FlyoutHeader != null)
				Schreiben(steuerung.FlyoutHeader, sb, 0, false, false);
			foreach (var gruppe in steuerung.GenerateFlyoutGrouping())
				foreach (Element element in gruppe)
				{
					_einträge.Add(new Eintrag { Flyout = shell, FlyoutEintrag = element });
					sb.AppendLine($"{_einträge.Count}: [Flyout] {(element as BaseShellItem)?.Title ?? (element as MenuItem)?.Text}");
				}
			if (steuerung.FlyoutFooter != null)
				Schreiben(steuerung.FlyoutFooter, sb, 0, false, false);
			sb.AppendLine("(back schließt das Flyout)");
			return true;
		}

		/// <summary>The menu entry opens the flyout; a flyout item is selected as its tap in the flyout does.</summary>
		private static string FlyoutTippen(Eintrag eintrag)
		{
			if (eintrag.FlyoutEintrag == null)
				eintrag.Flyout.FlyoutIsPresented = true;
			else
				((IShellController)eintrag.Flyout).OnFlyoutItemSelected(eintrag.FlyoutEintrag);
			return null;
		}

		/// <summary>Back closes an open flyout (as Android's drawer takes the back key first).</summary>
		private static bool FlyoutSchließen()
		{
			Shell shell = FlyoutShell();
			if (shell == null || !shell.FlyoutIsPresented)
				return false;
			shell.FlyoutIsPresented = false;
			return true;
		}

		/// <summary>Draws each SKCanvasView of the page (also a derived one, like the map's) into a PNG file in the data folder's "shots" folder.</summary>
		private string Aufnehmen()
		{
			Page seite = AktuelleSeite();
			if (seite == null)
				return "Keine Seite";
			var leinwände = Nachfahren(seite).OfType<View>().Where(v => v.GetType().GetMethod("SaveAsPng", new[] { typeof(string) }) != null).ToList();
			if (leinwände.Count == 0)
				return "Keine Grafik auf der Seite";
			int i = 0;
			foreach (View leinwand in leinwände)
			{
				i++;
				string datei = Path.Combine(HostSchnittstelle.Unterordner("shots"), $"{DateTime.Now:yyyyMMdd-HHmmss}-{seite.GetType().Name}-{i}.png");
				// The SKCanvasView stand-in paints into a raster surface and saves it itself.
				leinwand.GetType().GetMethod("InvalidateSurface", Type.EmptyTypes)?.Invoke(leinwand, null);
				leinwand.GetType().GetMethod("SaveAsPng", new[] { typeof(string) }).Invoke(leinwand, new object[] { datei });
				Melden("Bild gespeichert: " + datei);
			}
			return null;
		}
	}
}
