/*
 * Generic edit page that builds its form by reflection from the properties of `value` that carry
 * `EingabehilfeEditorAttribute`. Each editor binds to its property by name against `BindingContext
 * = value`, so edits write straight into the object. The save command runs the optional
 * validation, sets `DialogResult`, and closes the page unless it was opened through
 * `ShowDialogAsync`. It is reached from the toolbar check mark and optionally from the Return key
 * of the last field. Any text or checkbox change sets `dirty`.
 */
using NorbeTiaLT.Controls;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Klassen;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.XF.Controls;
using Serilog;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorbeTiaLT.Formular
{
    /// <summary>
    /// Formular zur Bearbeitung von quasiuniversellen Editor-Einträgen.
    /// Dies sind Einträge, die von der Datenbankklasse DatenbankEintrag abgeleitet sind.
    /// </summary>
    public class frmUniversalEditor<T> : GsMobileLitePage
    {
        /// <summary>
        /// Log entries are tagged with the closed generic page type.
        /// </summary>
        Serilog.ILogger Log = App.Log.ForContext<frmUniversalEditor<T>>();

        public T Value { get; private set; }

        /// <summary>
        /// Set by any edit through `SetDirty` and never reset.
        /// </summary>
        public bool dirty { get; private set; } = false;
        /// <summary>
        /// Optional; returning false keeps the page open with `DialogResult` false.
        /// </summary>
        Func<Task<bool>> Plausibilitätsprüfung = null;
        bool AlsShowDialoggestartet = false;

        string Header = null;

        private bool LetztesFeldSpeichert = false;

        StackLayout pnlMain;

        /// <summary>
        /// The constructor must assign `Header`, `LetztesFeldSpeichert` and `Speichern` before
        /// calling `BuildView`, because `BuildView` reads all three. `Header` is a string passed to
        /// `Image.Source`, which converts it to a file image source.
        /// </summary>
        public frmUniversalEditor(string? Titel, T value, Func<Task<bool>> validierung = null, string? Header = "Header_UniversalAuswahl", bool LetztesFeldSpeichert = false)
        {
            Title = Titel;
            Value = value;

            BindingContext = value;

            Plausibilitätsprüfung = validierung;
            this.LetztesFeldSpeichert = LetztesFeldSpeichert;

            // Starts false, so leaving without a successful save reports false.
            this.DialogResult = false;

            this.Header = Header;

            Speichern = new Command(async () =>
            {
                try
                {
                    if (Plausibilitätsprüfung == null)
                        DialogResult = true;
                    else
                    {
                        // A false result leaves `DialogResult` at its previous value, false unless
                        // an earlier save succeeded, and the page stays open.
                        if (await Plausibilitätsprüfung())
                        {
                            DialogResult = true;
                        }
                    }

                }
                catch (Exception e)
                {
                    // A validation exception is logged with the value's runtime type name and
                    // counts as a failed save.
                    Log.Error(e, "Fehler bei der Plausibilitätsprüfung in frmUniversalEditor<" + Value.GetType().Name + ">.");
                    DialogResult = false;
                }
                finally
                {
                    // Closes the page only when ShowDialogAsync was not used to open it and the save
                    // was accepted.
                    if (AlsShowDialoggestartet == false && DialogResult == true)
                    {
                        Close();
                    }
                }
            });

            BuildView();
        }

        /// <summary>
        /// Marks that the caller awaits the dialog, so the save command no longer calls `Close`
        /// itself.
        /// </summary>
        public Task<bool> ShowDialogAsync()
        {
            AlsShowDialoggestartet = true;
            return base.ShowDialogAsync();
        }

        Command Speichern;

        void BuildView()
        {
            var rootStack = new StackLayout();
            if (Header != null && Funktionen.HeaderGrafikVerwenden())
            {
                rootStack.Children.Add(new StackLayout()
                {
                    VerticalOptions = new LayoutOptions()
                    {
                        Alignment = LayoutAlignment.Start,
                        Expands = false
                    },
                    Children =
                    {
                        new Image()
                        {
                            Source = Header,
                        },
                    }
                }
        );
            }

            // Holds the label and editor pairs. It sits inside a `ScrollView`, so long forms can
            // scroll beneath the fixed header.
            pnlMain = new StackLayout()
            {
                VerticalOptions = new LayoutOptions()
                {
                    Alignment = LayoutAlignment.Start,
                    Expands = true
                }
            };

            rootStack.Children.Add(new StackLayout()
            {
                VerticalOptions = new LayoutOptions()
                {
                    Alignment = LayoutAlignment.Start,
                    Expands = true
                },
                Children =
                    {
                        new ScrollView()
                        {
                            Content = pnlMain,
                        }
                    }
            });

            ToolbarItems.Add(new ToolbarItem() { IconImageSource = Klassen.Konstanten.Icons.Haken.Hell, Command = Speichern });

            // Editable fields get consecutive tab indexes from 1, and read-only text and number
            // fields get 999 so they come last. For example, editable A, read-only B and editable
            // C get 1, 999 and 2.
            int TabindexDatenfelder = 1;
            foreach (var property in Value.GetType().GetProperties())
            {
                // Properties without the attribute do not appear in the form.
                var attr = (EingabehilfeEditorAttribute)property.GetCustomAttribute(typeof(EingabehilfeEditorAttribute));
                if (attr == null)
                {
                    continue;
                }

                // Created for every attributed property but added only when the editor does not
                // show its own caption.
                View bezeichnung = GetBezeichnungslabel(attr.Bezeichnung);

                View editor = null;
                bool BezeichnungEinfügenErforderlich = true;

                // Only string, int and bool edit types are supported; any other shows an alert and
                // leaves editor null, which is not added to the panel.
                if (attr.EditType == typeof(string))
                {
                    var entry = GetEditor();
                    entry.SetBinding(Entry.TextProperty, property.Name);
                    entry.IsReadOnly = attr.IsReadOnly;
                    if (!attr.IsReadOnly)
                    {
                        entry.ReturnType = ReturnType.Next;
                        entry.TabIndex = TabindexDatenfelder;
                    }
                    else
                        entry.TabIndex = 999;

                    editor = entry;
                }
                else if (attr.EditType == typeof(int))
                {
                    var entry = GetEditor();
                    entry.Keyboard = Keyboard.Numeric;
                    entry.SetBinding(Entry.TextProperty, property.Name);
                    entry.IsReadOnly = attr.IsReadOnly;
                    if (!attr.IsReadOnly)
                    {
                        entry.TabIndex = TabindexDatenfelder;
                        entry.ReturnType = ReturnType.Next;
                    }
                    else
                        entry.TabIndex = 999;
                    entry.ReturnType = ReturnType.Next;
                    editor = entry;
                }
                else if (attr.EditType == typeof(bool))
                {
                    // The checkbox shows the caption itself, so the separate label is skipped for
                    // bool fields.
                    var entry = GetCheckBox();
                    entry.SetBinding(GsCheckBox.IsCheckedProperty, property.Name);
                    entry.Text = attr.Bezeichnung;
                    entry.TabIndex = TabindexDatenfelder;

                    entry.lblBezeichnung.TextColor = Xamarin.Forms.Color.White;

                    BezeichnungEinfügenErforderlich = false;

                    editor = entry;
                }
                else
                {
                    DisplayAlert("", "Nicht unterstützter Daten-Typ in frmUniversalEditor.", Texte.AllgemeinOK);
                }

                if (BezeichnungEinfügenErforderlich)
                    pnlMain.Children.Add(bezeichnung);
                if (editor != null)
                    pnlMain.Children.Add(editor);

                // The counter advances only after an editable field, so read-only fields do not
                // leave gaps in the tab order.
                if (!attr.IsReadOnly)
                    TabindexDatenfelder++;
            }

            // Picks the last editable `GsEntryBox` that still has `ReturnType.Next`; checkboxes
            // and read-only entries are excluded. Its Return key then either saves, or becomes a
            // plain Default key so focus does not try to move past the end.
            var letztesEntryFeld = pnlMain.Children.Where(x => x.GetType() == typeof(GsEntryBox))?.Where(x => ((GsEntryBox)x).ReturnType == ReturnType.Next && !((GsEntryBox)x).IsReadOnly)?.LastOrDefault();
            if (letztesEntryFeld != null)
            {
                var le = letztesEntryFeld as GsEntryBox;
                if (LetztesFeldSpeichert == true)
                {
                    le.ReturnType = ReturnType.Done;
                    le.ReturnCommand = Speichern;
                }
                else
                    le.ReturnType = ReturnType.Default;
            }

            Content = rootStack;
        }

        /// <summary>
        /// Waits 250 ms after appearing, then focuses the first panel child whose type derives from
        /// `Entry` and stops. Labels and checkboxes are skipped.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await Task.Delay(250);
            foreach (var child in pnlMain.Children)
            {
                if (child.GetType().IsSubclassOf(typeof(Entry)))
                {
                    var x = (Entry)child;
                    x.Focus();
                    break;
                }
            }
        }

        #region Felder
        /// <summary>
        /// Creates a text entry with the shared margin and light text colour. Every text change
        /// marks the form dirty.
        /// </summary>
        GsEntryBox GetEditor()
        {
            var entry = new GsEntryBox()
            {
                Margin = new Thickness(Größen.Spacing),
            };
            entry.TextColor = Farben.TextFarbeHell;
            entry.PlaceholderColor = Farben.TextFarbeHell;
            entry.TextChanged += SetDirty;

            return entry;
        }

        /// <summary>
        /// Creates a checkbox with the shared margin; each check change marks the form dirty.
        /// </summary>
        GsCheckBox GetCheckBox()
        {
            var entry = new GsCheckBox()
            {
                Margin = new Thickness(Größen.Spacing),
            };
            entry.Checked_Changed += SetDirty;

            return entry;
        }

        private void SetDirty(object sender, EventArgs e)
        {
            dirty = true;
        }
        #endregion

        #region helpers
        /// <summary>
        /// Label shown above an editor, with side margins only so it sits close to its field.
        /// </summary>
        GsLabel GetBezeichnungslabel(string Bezeichnung)
        {
            return new GsLabel
            {
                TextColor = Farben.TextFarbeHell,
                Text = Bezeichnung,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(Größen.Spacing, 0, Größen.Spacing, 0)
            };
        }
        #endregion
    }
}
