/*
 * Shows a list of choices as buttons in a centred popup and hands the picked choice back through
 * an awaited task. The static DisplayActionSheetAsync wrappers first find a ContentPage, either
 * the page itself or a StartShell's current page. GetPopUp then reuses or inserts a GsActionSheet
 * in that page's root layout. ShowAsync rebuilds the popup's content, stores a new
 * TaskCompletionSource, shows the popup and awaits it, and Btn_Clicked completes that source with
 * the clicked button's item and closes. When no ContentPage with content is found, the wrappers
 * fall back to Xamarin.Forms' own Page.DisplayActionSheet.
 */
using DevExpress.XamarinForms.Popup;
using static NorbeTiaLT.Klassen.Konstanten;
using IXRITRA.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class GsActionSheet : IXRITRA.XF.Controls.GsPopup
    {
        private ILogger logger = Log.ForContext<GsActionSheet>();
        public GsActionSheet() : base(16, 16)
        {
            // The sheet is centred vertically; the two constructor arguments go straight to
            // GsPopup.
            VerticalAlignment = PopupVerticalAlignment.Middle;
        }


        /// <summary>
        /// One selectable entry: Text is the button caption, Tag is what the string overload of
        /// ShowAsync returns, and Icon is optional.
        /// </summary>
        public class GsActionSheetItem
        {
            public GsActionSheetItem()
            {
            }
            /// <summary>
            /// Tag is set to the same string, so a button built from plain text returns its own
            /// caption, e.g. new GsActionSheetItem("Abbrechen").Tag is "Abbrechen".
            /// </summary>
            public GsActionSheetItem(string Text)
            {
                this.Text = Text;
                Tag = Text;
            }
            public ImageSource Icon { get; set; }
            public string Text { get; set; }
            public object Tag { get; set; }
        }


        /// <summary>
        /// Wraps each string in an item whose Text and Tag are both that string, then returns the
        /// Tag of the chosen item. For example, with buttons "A" and "B", tapping B returns "B",
        /// and tapping a bottom button labelled "Abbrechen" returns "Abbrechen".
        /// </summary>
        public async Task<string> ShowAsync(string title, string Button1, string Button2Text, string Button3Text, params string[] buttons)
        {
            List<GsActionSheetItem> lst = new List<GsActionSheetItem>();
            lst = buttons.Select(X => new GsActionSheetItem
            {
                Text = X,
                Tag = X,
            }).ToList();

            var erg = await ShowAsync(title, Button1, Button2Text, Button3Text, lst);
            // A null result comes from Btn_Clicked being called with a null sender.
            if (erg == null) return null;

            return (string)erg.Tag;
        }


        /// <summary>
        /// Builds the layout top to bottom: title, thin divider, a scroll view of one button per
        /// item, second divider, then the optional bottom buttons. It then awaits a click and
        /// returns the exact item instance attached to the clicked button.
        /// </summary>
        public async Task<GsActionSheetItem> ShowAsync(string title, string Button1, string Button2Text, string Button3Text, IEnumerable<GsActionSheetItem> itms)
        {
            IXRITRA.Logging.SerilogExtension.TraceStart(logger, "ShowAsync");

            logger.Information("GsActionSheet-Titel: " + title);

            // The same instance is reused per page by GetPopUp, so the old content is dropped
            // before everything is rebuilt for this call.
            Content = null;

            StackLayout pnl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,

            };

            GsMobileLiteLabel lblÜberschrift = new GsMobileLiteLabel(NamedSize.Medium);
            lblÜberschrift.Text = title;
            lblÜberschrift.Margin = new Thickness(24, 16, 24, 14);
            lblÜberschrift.HorizontalTextAlignment = TextAlignment.Center;
            pnl.Children.Add(lblÜberschrift);
            pnl.Children.Add(new BoxView
            {
                Margin = new Thickness(24, 0),
                HeightRequest = 1,
                BackgroundColor = Farben.ControlHintergrundfarbe2
            });

            ScrollView scoller = new ScrollView();
            StackLayout pnl2 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            foreach (var itm in itms)
            {
                GsMobileButton btn = new GsMobileButton();
                // The item itself is stored on the button, so Btn_Clicked can hand the caller back
                // the same object.
                btn.Tag = itm;
                if (itm.Icon != null)
                    btn.Icon = itm.Icon;
                btn.BackgroundColor = Color.Transparent;
                btn.HorizontalContentAlignment = TextAlignment.Start;
                btn.Margin = new Thickness(6, 0, 6, 0);
                btn.Text = itm.Text;
                btn.Clicked += Btn_Clicked;
                pnl2.Children.Add(btn);
            }

            scoller.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
            scoller.Content = pnl2;
            pnl.Children.Add(scoller);
            pnl.Children.Add(new BoxView
            {
                Margin = new Thickness(0, 24),
                HeightRequest = 1,
                BackgroundColor = Farben.ControlHintergrundfarbe2
            });

            // Abbruch-Knopf
            GsMobileButton btnAbbruch = null;
            // A null or whitespace Button1 adds no cancel button.
            if (!string.IsNullOrWhiteSpace(Button1))
            {
                btnAbbruch = new GsMobileButton();
                btnAbbruch.HeightRequest = Größen.StandardButton;
                btnAbbruch.Text = Button1;
                btnAbbruch.TextColor = Farben.Rot;
                btnAbbruch.BackgroundColor = Color.Transparent;
                btnAbbruch.Clicked += Btn_Clicked;
                btnAbbruch.Margin = new Thickness(0, 0, 0, 6);
                btnAbbruch.Tag = new GsActionSheetItem(Button1);
            }

            // With a second or third button, all present bottom buttons share one right-aligned
            // horizontal row in the order Button1, Button2, Button3. Otherwise the cancel button,
            // if any, sits alone under the list.
            if (!string.IsNullOrWhiteSpace(Button2Text) || !string.IsNullOrWhiteSpace(Button3Text))
            {
                // ok / Button 2
                GsMobileButton btnButton2 = null;
                GsMobileButton btnButton3 = null;

                var pnlButtons = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    HeightRequest = Größen.StandardButton + Größen.Spacing,
                    Margin = new Thickness(0),
                    Padding = new Thickness(0)
                };

                if (!string.IsNullOrWhiteSpace(Button2Text))
                {
                    btnButton2 = new GsMobileButton();
                    btnButton2.HeightRequest = Größen.StandardButton;
                    btnButton2.Text = Button2Text;
                    btnButton2.TextColor = Farben.Rot;
                    btnButton2.BackgroundColor = Color.Transparent;
                    btnButton2.Clicked += Btn_Clicked;
                    btnButton2.Margin = new Thickness(0, 0, 0, 6);
                    btnButton2.Tag = new GsActionSheetItem(Button2Text);

                }
                // ok / Button 3

                if (!string.IsNullOrWhiteSpace(Button3Text))
                {
                    btnButton3 = new GsMobileButton();
                    btnButton3.HeightRequest = Größen.StandardButton;
                    btnButton3.Text = Button3Text;
                    btnButton3.TextColor = Farben.Rot;
                    btnButton3.BackgroundColor = Color.Transparent;
                    btnButton3.Clicked += Btn_Clicked;
                    btnButton3.Margin = new Thickness(0, 0, 0, 6);
                    btnButton3.Tag = new GsActionSheetItem(Button3Text);

                }

                if (btnAbbruch != null)
                    pnlButtons.Children.Add(btnAbbruch);
                if (btnButton2 != null)
                    pnlButtons.Children.Add(btnButton2);
                if (btnButton3 != null)
                    pnlButtons.Children.Add(btnButton3);


                pnl.Children.Add(pnlButtons);
            }
            else
            {
                if (btnAbbruch != null)
                    pnl.Children.Add(btnAbbruch);
            }

            Content = pnl;

            // A fresh source is made for every call, after the content is built and before Show,
            // so the next click completes this call's task.
            TaskCompletionSource = new TaskCompletionSource<GsActionSheetItem>();


            this.Show();
            return await TaskCompletionSource.Task;
        }


        /// <summary>
        /// Shared between ShowAsync, which creates it, and Btn_Clicked, which completes it; a new
        /// ShowAsync call replaces it.
        /// </summary>
        TaskCompletionSource<GsActionSheetItem> TaskCompletionSource;

        /// <summary>
        /// Handles item buttons and bottom buttons alike. The clicked button's Tag becomes the
        /// result, a null sender gives null, and the popup is then closed.
        /// </summary>
        private void Btn_Clicked(object sender, EventArgs e)
        {
            IXRITRA.Logging.SerilogExtension.TraceStart(logger, "Btn_Clicked");

            if (sender != null)
            {
                if (((GsMobileButton)sender).Tag != null)
                {
                    // The try only covers the debug log, so a failure while logging is logged and
                    // the result is still set below.
                    try
                    {
                        var to = ((GsMobileButton)sender).Tag;
                        logger.Debug("GsActionSheetItem Text: {0}", ((GsActionSheetItem)to).Text);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }

                }
                // TrySetResult lets the first click complete the task; any later completion
                // attempt leaves the result unchanged.
                TaskCompletionSource.TrySetResult((GsActionSheetItem)((GsMobileButton)sender).Tag);
            }
            else
            {
                TaskCompletionSource.TrySetResult(null);
            }

            Close();
        }



        #region Actionsheet Wrapper
        /// <summary>
        /// Uses the shell's current page as the host page.
        /// </summary>
        public static async new Task<string> DisplayActionSheetAsync(StartShell p, string title, string cancel, string destruction, params string[] buttons)
        {
            return (await GsActionSheet.DisplayActionSheetAsync(p.CurrentPage, title, cancel, destruction, buttons));
        }

        public static async new Task<string> DisplayActionSheetAsync(Shell p, string title, string cancel, string destruction, params string[] buttons)
        {
            return (await GsActionSheet.DisplayActionSheetAsync(p.CurrentPage, title, cancel, destruction, buttons));
        }

        /// <summary>
        /// Passes no third button. The cancel and destruction texts become Button1 and Button2.
        /// </summary>
        public static async new Task<string> DisplayActionSheetAsync(Page p, string title, string Button1, string Button2, params string[] buttons)
        {
            return (await GsActionSheet.DisplayActionSheetAsync(p, title, Button1, Button2, null, buttons));
        }


        /// <summary>
        /// GetPopUp as written either returns true or throws NotSupportedException. The fallback
        /// passes Button1 as cancel, Button2 as destruction and the strings to the platform's
        /// DisplayActionSheet.
        /// </summary>
        public static async new Task<string> DisplayActionSheetAsync(Page p, string title, string Button1, string Button2, string Button3, params string[] buttons)
        {
            if (TryGetfrmStartShell(p, out ContentPage cp))
            {
                if (GetPopUp(cp, out GsActionSheet PopUp))
                    return await PopUp.ShowAsync(title, Button1, Button2, Button3, buttons);
                else return await Task.FromResult<string>(null);
            }
            else
                return await p.DisplayActionSheet(title, Button1, Button2, buttons);

        }




        /// <summary>
        /// Returns the chosen item's Text, not its Tag; the fallback shows only each item's Text.
        /// </summary>
        public static async Task<string> DisplayActionSheetAsync(Page p, string title, string cancel, string destruction, params GsActionSheetItem[] buttons)
        {
            if (TryGetfrmStartShell(p, out ContentPage cp))
            {
                if (GetPopUp(cp, out GsActionSheet PopUp))
                    return (await PopUp.ShowAsync(title, cancel, destruction, null, buttons.ToList())).Text;
                else return await Task.FromResult<string>(null);
            }
            else
                return await p.DisplayActionSheet(title, cancel, destruction, buttons.Select(x => x.Text).ToArray());
        }


        public static async Task<string> DisplayActionSheetAsync(Page p, string title, string Button1, string Button2, string Button3, params GsActionSheetItem[] buttons)
        {
            if (TryGetfrmStartShell(p, out ContentPage cp))
            {
                if (GetPopUp(cp, out GsActionSheet PopUp))
                    return (await PopUp.ShowAsync(title, Button1, Button2, Button3, buttons.ToList())).Text;
                else return await Task.FromResult<string>(null);
            }
            else
                return await p.DisplayActionSheet(title, Button1, Button2, buttons.Select(x => x.Text).ToArray());
        }


        /// <summary>
        /// Accepts a ContentPage directly, or a page whose exact type is StartShell by taking its
        /// current page. It reports true only when that ContentPage has non-null Content to host
        /// the popup.
        /// </summary>
        public static bool TryGetfrmStartShell(Page p, out ContentPage ContentPage)
        {
            ContentPage = p as ContentPage;

            if (ContentPage == null && p.GetType() == typeof(StartShell))
                ContentPage = ((StartShell)p).CurrentPage as ContentPage;

            return ContentPage != null && ContentPage.Content != null;
        }


        /// <summary>
        /// The popup must live inside a layout. If the page content is exactly a ScrollView, the
        /// layout inside it is used; otherwise the page content itself must be the layout. Only
        /// types whose direct base is Layout&lt;View&gt;, such as StackLayout or Grid, pass the
        /// check; anything else throws. The first child of exact type GsActionSheet is reused, or a
        /// new one is appended, so each page keeps one sheet.
        /// </summary>
        public static bool GetPopUp(Xamarin.Forms.ContentPage ContentPage, out GsActionSheet PopUp)
        {
            PopUp = new GsActionSheet();
            if (ContentPage.Content.GetType() == typeof(ScrollView))
            {
                var sV = (ScrollView)ContentPage.Content;
                if (sV.Content.GetType().BaseType == typeof(Xamarin.Forms.Layout<Xamarin.Forms.View>))
                {
                    PopUp = ((Layout<View>)sV.Content).Children.Where(X => X != null && X.GetType() == typeof(GsActionSheet)).Select(x => (GsActionSheet)x).FirstOrDefault();
                    if (PopUp == null)
                    {
                        PopUp = new GsActionSheet();
                        ((Layout<View>)sV.Content).Children.Add(PopUp);
                    }

                    return true;
                }
                else throw new NotSupportedException("Es werden nur Panels (Stacklayout etc) unterstützt");
            }

            if (ContentPage.Content.GetType().BaseType == typeof(Xamarin.Forms.Layout<Xamarin.Forms.View>))
            {
                PopUp = ((Layout<View>)ContentPage.Content).Children.Where(X => X != null && X.GetType() == typeof(GsActionSheet)).Select(x => (GsActionSheet)x).FirstOrDefault();
                if (PopUp == null)
                {
                    PopUp = new GsActionSheet();
                    ((Layout<View>)ContentPage.Content).Children.Add(PopUp);
                }

                return true;
            }
            else throw new NotSupportedException("Es werden nur Panels (Stacklayout etc) unterstützt");

        }

        #endregion
    }
}
