/*
 * Builds an input form for the Sachdaten fields of one Berechnungsschritt, with the fields taken
 * from the Eingabehilfe_SY that matches the step's SY. The constructor makes one control per field
 * and binds it to the field's Value. It also records a required-value check for each Muss field
 * and lists the numeric fields that have limits. For a saved step the fields are filled from its
 * stored Sachdaten; for a new step they come from a static memory kept per SY. Saving runs the
 * required checks, then rounds and clamps the numbers, updates that memory and sets DialogResult.
 * Ergebnis then returns the values as name/value pairs.
 */
using IXRITRA.XF.Forms.Progress;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using NorbeTiaLT.Klassen;
using DevExpress.XamarinForms.Editors;
using IXRITRA.XF.Controls;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using Serilog;
using NorbeTia.Datenbank.Projekt;
using System.Threading.Tasks;
using SkiaSharp.Extended.Svg;
using NorbeTiaLT.Controls;

namespace NorbeTiaLT.Formular.Sachdatenabfrage
{
    public class frmSachdatenabfrage : GsMobileLitePage
    {
        /// <summary>
        /// Static, so remembered values outlive this form and reach the next form for the same SY.
        /// The key is an SY; the value is the Ergebnis list at the time of saving. Only Speichern
        /// writes to it.
        /// </summary>
        private static Dictionary<string, List<KeyValuePair<string, string>>> dictMerkliste = new Dictionary<string, List<KeyValuePair<string, string>>>();

        private Berechnungsschritt Schritt;
        /// <summary>
        /// Each entry pairs a required field's control with an async check that shows an alert and
        /// returns false when the Value is empty or whitespace.
        /// </summary>
        private List<Tuple<View, Func<Task<bool>>>> MussFelder;
        /// <summary>
        /// Numeric entry boxes whose definition sets a minimum or a maximum; each box's
        /// BindingContext is its Sachdatenfeld, which Speichern reads back.
        /// </summary>
        private List<GsEntryBox> MinMaxFelder;
        private CheckBox checkMerken = new CheckBox();
        /// <summary>
        /// Holds the definition object whose Sachdatenfelder are bound to the controls, so it also
        /// carries the entered values.
        /// </summary>
        private Eingabehilfe_SY sy;

        public frmSachdatenabfrage(Berechnungsschritt Schritt)
        {
            this.Schritt = Schritt;
            MussFelder = new List<Tuple<View, Func<Task<bool>>>>();
            MinMaxFelder = new List<GsEntryBox>();

            // The check-mark toolbar item is the only way in the shown code to start Speichern.
            ToolbarItems.Add(new ToolbarItem(string.Empty, Konstanten.Icons.Haken.Hell, () => {
                Speichern();
            }, ToolbarItemOrder.Default, 0) { });

            ScrollView sv = new ScrollView()
            {
                Margin = 5
            };

            GsMobileLiteLabel lblBeschreibung = new GsMobileLiteLabel(NamedSize.Medium)
            {
                Text = string.Format(Konstanten.Texte.SachdatenabfrageBeschreibung, Schritt.Werte.P1),
                Margin = new Thickness(Konstanten.Größen.Spacing, 0, Konstanten.Größen.Spacing, 25)
            };

            var mainLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            mainLayout.Children.Add(lblBeschreibung);

            // If no definition exists for this SY, the form shows only the description: no fields,
            // and no remember checkbox.
            sy = Projektmanager.Instanz.Einstellung.Globalparameter.GetSy(Schritt.Werte.SY);
            if (sy != null)
            {
                // Fields are bound and filled on the object returned by EinfacheKopie, not on the
                // one GetSy returned.
                sy = sy.EinfacheKopie();
                // Counts once per field, including list fields that get no TabIndex. For the types
                // text, liste, numerisch, the TabIndex values are 1, none, 3.
                int intNextTab = 1;
                foreach (Eingabehilfe_SY.Sachdatenfeld itm in sy.Sachdatenfelder)
                {

                    var lblElementBeschreibung = new GsMobileLiteLabel(itm.Name, NamedSize.Medium)
                    {
                        Margin = new Thickness(Konstanten.Größen.Spacing, 0, Konstanten.Größen.Spacing, 0)
                    };
                    mainLayout.Children.Add(lblElementBeschreibung);

                    View vElement = null;

                    // Lower-casing makes the type match case-insensitive; an unknown type gets
                    // only its name label, and vElement stays null.
                    switch (itm.Typ.ToLower())
                    {
                        case "numerisch":
                        case "text":
                            var ItemLayout = new StackLayout
                            {
                                Orientation = StackOrientation.Horizontal,
                            };
                            var Element = new GsEntryBox
                            {
                                Margin = Konstanten.Größen.MarginLinksRechtsUnten
                            };
                            ItemLayout.Children.Add(Element);
                            // Making the field the BindingContext lets the binding use the plain
                            // path Value, and lets Speichern get the field back from the box.
                            Element.BindingContext = itm;

                            Element.TextColor = Konstanten.Farben.TextFarbeHell;
                            Element.PlaceholderColor = Konstanten.Farben.TextFarbeHell;

                            Element.SetBinding(Xamarin.Forms.Editor.TextProperty, nameof(itm.Value));
                            Element.HorizontalOptions = LayoutOptions.FillAndExpand;
                            Element.ReturnType = ReturnType.Next;
                            Element.TabIndex = intNextTab;
                            vElement = Element;

                            GsMobileLiteLabel lblEinheit = new GsMobileLiteLabel(NamedSize.Medium);
                            switch (itm.Typ.ToLower())
                            {
                                case "numerisch":
                                    Element.Keyboard = Keyboard.Numeric;

                                    if (itm.Eigenschaften_Numerisch != null)
                                    {
                                        // Defaults are written before the stored or remembered
                                        // values are applied further down, so those values take
                                        // their place.
                                        if (itm.Eigenschaften_Numerisch.mit_Defaultwert) itm.Value = itm.Eigenschaften_Numerisch.Defaultwert.ToString();
                                        lblEinheit.Text = itm.Eigenschaften_Numerisch.Einheit;
                                        // Only fields with a minimum or maximum are rounded and
                                        // clamped in Speichern; other numeric fields are saved as
                                        // typed.
                                        if (itm.Eigenschaften_Numerisch.mit_Maximum || itm.Eigenschaften_Numerisch.mit_Minimum) MinMaxFelder.Add(Element);
                                    }
                                    break;

                                case "text":
                                    Element.Keyboard = Keyboard.Text;
                                    if (itm.Eigenschaften_Text != null)
                                    {
                                        // A null default or unit becomes an empty string.
                                        itm.Value = NULLString(itm.Eigenschaften_Text.Defaultwert);
                                        lblEinheit.Text = NULLString(itm.Eigenschaften_Text.Einheit);
                                    }
                                    break;
                            }

                            ItemLayout.Children.Add(lblEinheit);
                            mainLayout.Children.Add(ItemLayout);
                            break;


                        case "liste":
                            itm.Value = itm.Eigenschaften_Liste.Defaultwert;
                            var Cmd = new GsMobileButton
                            {
                                BindingContext = itm,
                                Margin = Konstanten.Größen.MarginLinksRechtsUnten,
                                HeightRequest = Konstanten.Größen.StandardButton,
                                TextColor= Konstanten.Farben.TextFarbeHell,
                            };

                            // The button shows the current Value through its binding, and Tag
                            // passes the field to Cmd_Clicked.
                            Cmd.SetBinding(GsMobileButton.TextProperty, nameof(itm.Value));
                            Cmd.Clicked += Cmd_Clicked;
                            Cmd.Tag = itm;
                            vElement = Cmd;
                            mainLayout.Children.Add(Cmd);
                            break;
                    }

                    intNextTab++;

                    if (itm.Muss)
                    {
                        // The lambda captures the current itm, so each check reads its own field
                        // when Speichern calls it.
                        MussFelder.Add(new Tuple<View, Func<Task<bool>>>(vElement, async () =>
                        {
                            if (string.IsNullOrWhiteSpace(itm.Value))
                            {
                                await DisplayAlert(string.Empty, string.Format(Konstanten.Texte.MussFeldNichtGefülltMeldung, "\"" + itm.Name + "\""), Konstanten.Texte.AllgemeinOK);
                                return false;
                            }
                            else
                                return true;
                        }));
                    }
                }

                var LayoutMerken = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = Konstanten.Größen.MarginLinksRechtsUnten
                };
#pragma warning disable CS0612 // Typ oder Element ist veraltet
                // Starts unchecked; it is pre-checked below only when remembered values are
                // loaded.
                checkMerken.IsChecked = false;
                checkMerken.Margin = new Thickness(0);
                checkMerken.Color = Konstanten.Farben.TextFarbeHell;
                LayoutMerken.Children.Add(checkMerken);
#pragma warning restore CS0612 // Typ oder Element ist veraltet

                GsMobileLiteLabel lblMerken = new GsMobileLiteLabel(NamedSize.Medium)
                {
                    Margin = new Thickness(0),
                    Text = Konstanten.Texte.SachdatenabfrageMerken,
                };
                // Tapping the label toggles the checkbox as well.
                lblMerken.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => checkMerken.IsChecked = !checkMerken.IsChecked) });
                LayoutMerken.Children.Add(lblMerken);

                mainLayout.Children.Add(LayoutMerken);

                // A step with an ID above 0 already exists, so its own Sachdaten fill the fields
                // matched by name. The remembered values are not used, and names missing from the
                // definition are ignored.
                if (Schritt.ID > 0)
                {
                    foreach (KeyValuePair<string, string> erg in Schritt.Werte.lstSachdaten)
                    {
                        foreach (Eingabehilfe_SY.Sachdatenfeld itm in sy.Sachdatenfelder)
                        {
                            if (itm.Name == erg.Key)
                                itm.Value = erg.Value;
                        }
                    }
                }
                else
                {
                    // For a new step, values remembered for this SY fill the fields, and the
                    // checkbox is checked so they stay remembered unless the user unchecks it.
                    if (dictMerkliste.ContainsKey(sy.SY))
                    {
                        checkMerken.IsChecked = true;
                        foreach (var itm in dictMerkliste[sy.SY])
                        {
                            foreach (Eingabehilfe_SY.Sachdatenfeld item in sy.Sachdatenfelder)
                            {
                                if (item.Name == itm.Key)
                                    item.Value = itm.Value;
                            }
                        }
                    }
                    else
                    {
                        checkMerken.IsChecked = false;
                    }
                }
            }

            sv.Content = mainLayout;

            Content = sv;
        }

        /// <summary>
        /// Opens a choice sheet for a list field. Dismissing the sheet returns null and changes
        /// nothing. The free-input entry is passed as the destruction button and shows only when
        /// FreieEingabeMöglich is set; otherwise it is null.
        /// </summary>
        private void Cmd_Clicked(object sender, EventArgs e)
        {
            Microsoft.VisualStudio.Threading.JoinableTask unused = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                GsMobileButton btn = (GsMobileButton)sender;

                if (btn != null)
                {
                    if (btn.Tag != null)
                    {
                        Eingabehilfe_SY.Sachdatenfeld datenfeld = (Eingabehilfe_SY.Sachdatenfeld)btn.Tag;

                        string Freieingabe = null;
                        if (datenfeld.Eigenschaften_Liste.FreieEingabeMöglich)
                        {
                            Freieingabe = Konstanten.Texte.SachdatenabfrageFreieingabe;
                        }

                        string erg = await DisplayActionSheet(datenfeld.Name, Konstanten.Texte.AllgemeinAbbruch, Freieingabe, datenfeld.Eigenschaften_Liste.Auswahlliste.ToArray());
                        if (erg != null)
                        {
                            if (erg == Konstanten.Texte.SachdatenabfrageFreieingabe)
                            {
                                // A prompt cancelled this way returns null and leaves Value as it
                                // was.
                                erg = await DisplayPromptAsync(datenfeld.Name, "", Konstanten.Texte.AllgemeinOK, Konstanten.Texte.AllgemeinAbbruch);
                                if (erg != null)
                                {
                                    if (erg != Konstanten.Texte.AllgemeinAbbruch)
                                    {
                                        datenfeld.Value = erg;
                                    }
                                }
                            }
                            else
                            {
                                // Choosing the cancel button returns its text, which must not
                                // become the value.
                                if (erg != Konstanten.Texte.AllgemeinAbbruch)
                                {
                                    datenfeld.Value = erg;
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure ends the save: DialogResult stays
        /// unset and the dictionary is not touched.
        /// </summary>
        private void Speichern()
        {
            Microsoft.VisualStudio.Threading.JoinableTask unused = Konstanten.JoinableTaskFactory.RunAsync(async () =>
            {
                foreach (var itm in MussFelder)
                {
                    // Required checks run one at a time in field order, so at most one alert
                    // appears; the failing control gets focus.
                    Task<bool> t = itm.Item2();
                    if (!await t)
                    {
                        try
                        {
                            // Focus sits inside a try, so an exception there still ends the save
                            // instead of letting it continue.
                            itm.Item1.Focus();
                            return;
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }

                foreach (GsEntryBox gs in MinMaxFelder)
                {
                    Eingabehilfe_SY.Sachdatenfeld Feldinfo = (Eingabehilfe_SY.Sachdatenfeld)gs.BindingContext;
                    // An empty numeric field is skipped. Text that double.TryParse cannot read
                    // under the current culture focuses that box and ends the save; fields handled
                    // before it keep their rounded values.
                    if (!String.IsNullOrWhiteSpace(Feldinfo.Value))
                    {
                        if (!double.TryParse(Feldinfo.Value, out double d))
                        {
                            try
                            {
                                gs.Focus();
                            }
                            catch (Exception)
                            {
                            }
                            return;
                        }
                        // The value is first rounded to NKStellen decimal places, and the rounded
                        // number is then clamped. With NKStellen 2 and Minimum 0, "-1.234" becomes
                        // -1.23 and is then set to "0". With Maximum 100, "100.456" becomes 100.46
                        // and is then set to "100".
                        d = Math.Round(d, Feldinfo.Eigenschaften_Numerisch.NKStellen);
                        Feldinfo.Value = d.ToString();
                        if (Feldinfo.Eigenschaften_Numerisch.mit_Minimum && d < Feldinfo.Eigenschaften_Numerisch.Minimum) Feldinfo.Value = Feldinfo.Eigenschaften_Numerisch.Minimum.ToString();
                        else if (Feldinfo.Eigenschaften_Numerisch.mit_Maximum && d > Feldinfo.Eigenschaften_Numerisch.Maximum) Feldinfo.Value = Feldinfo.Eigenschaften_Numerisch.Maximum.ToString();
                    }
                }

                // The entry is removed first so that Add cannot hit a duplicate key; if the
                // checkbox is unchecked, the remembered values for this SY are simply dropped.
                if (dictMerkliste.ContainsKey(Schritt.Werte.SY)) dictMerkliste.Remove(Schritt.Werte.SY);
                if (checkMerken.IsChecked) dictMerkliste.Add(Schritt.Werte.SY, Ergebnis());

                // Set only after all required and numeric checks have passed.
                DialogResult = true;
            });
        }

        /// <summary>
        /// Returns one pair per definition field, in definition order, with the values as they are
        /// after Speichern's rounding and clamping.
        /// </summary>
        public List<KeyValuePair<string, string>> Ergebnis()
        {
            var lst = new List<KeyValuePair<string, string>>();

            foreach (Eingabehilfe_SY.Sachdatenfeld itm in sy.Sachdatenfelder)
            {
                lst.Add(new KeyValuePair<string, string>(itm.Name, itm.Value));
            }

            return lst;
        }

        private string NULLString(string value)
        {
            if (value == null) return "";
            else return value;
        }
    }
}
