/*
 * Turns a DevExpress popup into an awaitable modal dialog that yields a bool. ShowDialog creates a
 * TaskCompletionSource, opens the popup and awaits its task. SetDialogResult completes the task
 * with the caller's value and closes the popup. When autoClose is set, GsPopup_Closing completes a
 * still-pending task with false whenever the popup closes some other way. The overload taking a
 * page first places the popup in that page's layout panel and detaches it once the result arrives.
 * Each instance runs one dialog at a time, and a second call made while one is pending returns
 * false at once.
 */
using DevExpress.XamarinForms.Popup;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using static Ixritra.Funktionen.Utility;
using System.ComponentModel;
using Xamarin.Essentials;

namespace IXRITRA.XF.Controls
{
    public class GsPopup : DXPopup
    {
        /// <summary>
        /// Non-null only while a ShowDialog call is waiting, so it also serves as the guard against
        /// overlapping dialogs.
        /// </summary>
        TaskCompletionSource<bool> TaskCompletionSource;

        /// <summary>
        /// Panel found by Show(ContentPage) that hosts the popup; ShowDialog(ContentPage, ...) sets
        /// it back to null after removing the popup from it.
        /// </summary>
        Layout<View> _layoutParent;

        /// <summary>
        /// Hides the base IsOpen so that its setter is private; other code opens and closes the
        /// popup through Show and Close.
        /// </summary>
        public bool IsOpen
        {
            get { return base.IsOpen; }
            private set { base.IsOpen = value; }
        }

        /// <summary>
        /// Each value applies to every side or corner, so 16 gives Thickness(16) and
        /// CornerRadius(16); the parameters share the base property names, which is why the
        /// assignments go through base.
        /// </summary>
        public GsPopup(int Margin = 16, int CornerRadius = 16)
        {
            AllowScrim = true;
            VerticalAlignment = PopupVerticalAlignment.Center;
            HorizontalAlignment = PopupHorizontalAlignment.Center;
            base.Margin = new Thickness(Margin);
            base.CornerRadius = new CornerRadius(CornerRadius);
            BackgroundColor = GsControls.FensterHintergrundfarbe;
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Show()
        {
            IsOpen = true;
        }

        public ContentPage ParentPage { get; set; }

        /// <summary>
        /// Hosts the popup inside the page's layout panel, reusing this popup if it is already placed
        /// there instead of adding it a second time.
        /// </summary>
        void Show(ContentPage page)
        {
            ParentPage = page;
            // Page content is matched by exact type: a ScrollView's content, or content whose
            // direct base type is Layout<View> (such as StackLayout) or Grid (a class derived from
            // Grid).
            if (page.Content.GetType() == typeof(ScrollView))
            {
                ScrollView s = (ScrollView)page.Content;
                if (s.Content.GetType().BaseType == typeof(Layout<View>))
                {
                    _layoutParent = (Layout<View>)s.Content;
                }
            }
            else if (page.Content.GetType().BaseType == typeof(Layout<View>))
            {
                _layoutParent = (Layout<View>)(page.Content);
            }
            else if (page.Content.GetType().BaseType == typeof(Grid))
            {
                _layoutParent = (Layout<View>)(page.Content);
            }
            else throw new NotSupportedException("Es werden nur Panels (Stacklayout etc) unterstützt");
            // This instance is added to the panel only if it is not already there; other popups are left alone.
            var s1 = _layoutParent.Children.Where(X => X != null && X == this).Select(x => (GsPopup)x).FirstOrDefault();
            if (s1 == null)
            { 
                s1 = this;
                _layoutParent.Children.Add(s1);
            }
            s1.Show();
        }

        public virtual async Task<bool> ShowDialog(bool autoClose = true)
        {
            if (TaskCompletionSource == null)
            {
                TaskCompletionSource = new TaskCompletionSource<bool>();
                // Lets any closing of the popup, not only SetDialogResult, end the wait with
                // false.
                if (autoClose) Closing += GsPopup_Closing;
                Show();

                // Resumes when SetDialogResult or GsPopup_Closing completes the task.
                bool result = await TaskCompletionSource.Task;

                // Cleared so that a later ShowDialog call is accepted.
                TaskCompletionSource = null;

                return result;
            }
            else
                return await Task.FromResult(false);
        }


        public virtual async Task<bool> ShowDialog(ContentPage parent, bool autoClose = true)
        {
            if (TaskCompletionSource == null)
            {
                TaskCompletionSource = new TaskCompletionSource<bool>();
                // Same flow as the parameterless overload, except that the popup is hosted in the
                // page's panel.
                if (autoClose) Closing += GsPopup_Closing;
                Show(parent);

                bool result = await TaskCompletionSource.Task;

                TaskCompletionSource = null;

                // The popup is detached after the dialog, also when it was already in the panel.
                if (_layoutParent.Children.Contains(this))
                {
                    _layoutParent.Children.Remove(this);
                    _layoutParent = null;
                }
                return result;
            }
            else
                return await Task.FromResult(false);
        }


        private void GsPopup_Closing(object sender, CancelEventArgs e)
        {
            if (TaskCompletionSource != null)
            {
                // WaitingForActivation is the status of a TaskCompletionSource task that has no
                // result yet, so a dialog already ended by SetDialogResult is left as it is.
                if (TaskCompletionSource.Task.Status == TaskStatus.WaitingForActivation)
                {
                    // TrySetResult is used so that the result never throws when the task has
                    // already completed.
                    Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
                    { TaskCompletionSource.TrySetResult(false); });
                }
            }
        }

        /// <summary>
        /// Completes the pending task before closing, so the Closing handler then finds the task
        /// already finished and does not overwrite the value with false.
        /// </summary>
        public void SetDialogResult(bool result)
        {
            if (TaskCompletionSource != null) TaskCompletionSource.SetResult(result);
            Close();
            TaskCompletionSource = null;
        }
    }
}
