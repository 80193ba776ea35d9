/*
 * Lets a Shell page be shown as an awaitable dialog that returns a bool. ShowDialogAsync registers
 * a route that resolves to this same instance, records the page in the shell's DialogCollection,
 * navigates to it and awaits a task. Setting DialogResult completes that task and, when
 * PopOnresult is true, removes the page from navigation. Close, the back button, Disappearing and
 * GsStandardShell.OnNavigating each end a dialog that has no result yet with false. The alert and
 * prompt wrappers run the base dialogs on the main thread, so they can be awaited from any thread.
 */
using Ixritra.Funktionen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Ixritra.Funktionen.Utility;

namespace IXRITRA.XF.Controls
{
    public class GsStandardContentPage : ContentPage
    {
        /// <summary>
        /// Task awaited by ShowDialogAsync; a new one is created only when there is none or the
        /// previous one has completed.
        /// </summary>
        TaskCompletionSource<bool> _DialogResultTaskCompletionSource;

        /// <summary>
        /// Null means no result yet; Close, OnBackButtonPressed, Seite_Disappearing and the shell
        /// check this to decide whether to supply false.
        /// </summary>
        bool? _DialogResult;

        public Color StartColor { get; set; } = Color.Transparent;
        public Color EndColor { get; set; } = Color.Transparent;
        /// <summary>
        /// Relative URI made of the shell location at first show plus the generated route segment;
        /// compared with CurrentState.Location to recognise this page as current, and reused on
        /// later calls.
        /// </summary>
        internal Uri EigeneRoute { get; private set; } = null;

        /// <summary>
        /// Set to false when navigation is already taking the page away, so the DialogResult setter
        /// does not remove it a second time.
        /// </summary>
        internal bool PopOnresult { get; set; } = true;

        /// <summary>
        /// True from the end of navigation to the page until the page is removed.
        /// </summary>
        private bool IsDialogOpen { get; set; } = false;


        public GsStandardContentPage()
        {
            Visual = VisualMarker.Material;
        }
        public async Task DisplayAlert(string title, string message, string cancel)
        {
            await MainThread.InvokeOnMainThreadAsync(() => base.DisplayAlert(title, message, cancel));
        }
        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return await MainThread.InvokeOnMainThreadAsync<bool>(() => base.DisplayAlert(title, message, accept, cancel));
        }
        public async Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel", string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "")
        {
            return await MainThread.InvokeOnMainThreadAsync<string>(() => base.DisplayPromptAsync(title, message, accept, cancel, placeholder, maxLength, keyboard, initialValue));
        }

        public bool? DialogResult
        {
            get { return _DialogResult; }
            set
            {
                // The value is stored even when no dialog is pending; otherwise it also completes
                // the awaited task, and TrySetResult leaves an already completed task unchanged.
                _DialogResult = value;
                if (_DialogResultTaskCompletionSource != null)
                {
                    _DialogResultTaskCompletionSource.TrySetResult(value.Value);
                    // The page is taken out of both DialogCollection and the navigation stack, so
                    // the caller of ShowDialogAsync continues on the page beneath it.
                    if (PopOnresult && IsDialogOpen)
                    {
                        if (EigeneRoute != null)
                        {
                            ((GsStandardShell)Shell.Current).DialogCollection.Remove(this);
                        }
                        Shell.Current.Navigation.RemovePage(this);
                        IsDialogOpen = false;
                    }
                }
            }
        }

        public async Task<bool> ShowDialogAsync()
        {
            try
            {
                if (Shell.Current != null)
                {
                    // A finished earlier dialog is reset (result cleared, PopOnresult restored),
                    // while a still-pending task is reused, so a repeated call awaits the same
                    // result.
                    if (_DialogResultTaskCompletionSource == null || _DialogResultTaskCompletionSource.Task.IsCompleted)
                    {
                        _DialogResult = null;
                        PopOnresult = true;
                        _DialogResultTaskCompletionSource = new TaskCompletionSource<bool>();
                    }
                    if (EigeneRoute == null)
                    {
                        var loc = Shell.Current.CurrentState.Location;
                        // The route's own name, giving this very page (not a new instance).
                        string route = "vor" + Guid.NewGuid();
                        Routing.RegisterRoute(route, new EigeneSeite(this));
                        EigeneRoute = new Uri(loc.OriginalString + "/" + route, UriKind.Relative);
                    }
                    ((GsStandardShell)Shell.Current).DialogCollection.Add(this);
                    // Only the last segment, for example "vor" followed by a GUID, is passed, so
                    // Shell resolves it as a relative route and pushes this page on top of the
                    // current location.
                    await Shell.Current.GoToAsync(EigeneRoute.OriginalString.Substring(EigeneRoute.OriginalString.LastIndexOf('/') + 1));
                    IsDialogOpen = true;
                    Disappearing += Seite_Disappearing;
                    return await _DialogResultTaskCompletionSource.Task;
                }
            }
            catch (Exception ex)
            {
                ExceptionAnzeigen(ex);
            }
            // Returned when there is no Shell.Current or when an exception was shown.
            return false;
        }
        class EigeneSeite : RouteFactory
        {
            readonly Element _seite;
            public EigeneSeite(Element seite) { _seite = seite; }
            public override Element GetOrCreate() => _seite;
        }

        /// <summary>
        /// A page without a dialog task is simply removed; for a dialog, a missing result becomes
        /// false through the setter, which also removes the page; a result that is already set
        /// still removes the page if it is open.
        /// </summary>
        public void Close()
        {
            if (Shell.Current != null)
            {
                if (_DialogResultTaskCompletionSource != null)
                {
                    if (!DialogResult.HasValue)
                    {
                        PopOnresult = true;
                        DialogResult = false;
                    }
                    else
                    {
                        if (IsDialogOpen)
                        {
                            if (EigeneRoute != null)
                            {
                                ((GsStandardShell)Shell.Current).DialogCollection.Remove(this);
                            }
                            Shell.Current.Navigation.RemovePage(this);
                            IsDialogOpen = false;
                        }
                    }
                }
                else
                {
                    Shell.Current.Navigation.RemovePage(this);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Applies only while this dialog page is current; PopOnresult is false because the
            // base back handling pops the page itself.
            if (EigeneRoute != null && Shell.Current.CurrentState.Location == EigeneRoute)
            {
                if (!DialogResult.HasValue)
                {
                    PopOnresult = false;
                    DialogResult = false;
                }
            }
            return base.OnBackButtonPressed();
        }

        private void Seite_Disappearing(object sender, EventArgs e)
        {
            // Leaving the page any other way still completes the awaited task with false (a page pushed above it
            // hides it without leaving it).
            if (!DialogResult.HasValue && Shell.Current?.Navigation.NavigationStack.Contains(this) != true) DialogResult = false;
        }
    }
}
