/*
 * Shell that tracks the pages opened through GsStandardContentPage.ShowDialogAsync and, before a
 * pop or pop-to-root navigation, completes any of them still lacking a result with false. It sets
 * PopOnresult to false first, because the navigation already in progress removes the page and the
 * DialogResult setter must not remove it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXRITRA.XF.Controls
{
    public class GsStandardShell : Shell
    {
        /// <summary>
        /// Filled by ShowDialogAsync; entries leave through DialogResult, Close or this navigation
        /// handler.
        /// </summary>
        internal List<GsStandardContentPage> DialogCollection { get; set; } = new List<GsStandardContentPage>();

        protected override void OnNavigating(ShellNavigatingEventArgs args)
        {
            if (args != null)
            {
                if (DialogCollection != null && DialogCollection.Any())
                {
                    // For a single pop, the page being left is the dialog whose EigeneRoute equals
                    // the current location.
                    if (args.Source.Equals(ShellNavigationSource.Pop))
                    {
                        GsStandardContentPage s = null;
                        try
                        {
                            s = DialogCollection.Where(x => x.EigeneRoute != null && x.EigeneRoute == args.Current.Location).FirstOrDefault();
                        }
                        catch (Exception)
                        {
                            // Any error during the lookup is treated as no matching dialog, and
                            // navigation continues.
                            s = null;
                        }


                        if (s != null)
                        {
                            if (!s.DialogResult.HasValue)
                            {
                                s.PopOnresult = false;
                                s.DialogResult = false;
                            }
                            DialogCollection.Remove(s);
                        }
                    }
                    else if (args.Source.Equals(ShellNavigationSource.PopToRoot))
                    {
                        // Pop-to-root removes every recorded dialog, so each one still pending is
                        // ended with false before the list is cleared.
                        foreach (GsStandardContentPage s in DialogCollection)
                        {
                            if (!s.DialogResult.HasValue)
                            {
                                s.PopOnresult = false;
                                s.DialogResult = false;
                            }
                        }

                        DialogCollection.Clear();
                    }
                }
            }
            // Base handling runs in every case, after the dialogs have been settled.
            base.OnNavigating(args);
        }
    }
}
