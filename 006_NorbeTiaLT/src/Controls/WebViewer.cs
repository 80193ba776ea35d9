/*
 * A WebView with a bindable Func that takes a JavaScript string and asynchronously returns a
 * result string. Its default OneWayToSource mode pushes a delegate assigned on the control out to
 * the bound source.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorbeTiaLT.Controls
{
    public class WebViewer : WebView
    {
        public Func<string, Task<string>> EvaluateJavascript
        {
            get { return (Func<string, Task<string>>)GetValue(EvaluateJavascriptProperty); }
            set { SetValue(EvaluateJavascriptProperty, value); }
        }

        public static BindableProperty EvaluateJavascriptProperty = BindableProperty.Create("EvaluateJavascript", typeof(Func<string, Task<string>>), typeof(WebViewer), null, BindingMode.OneWayToSource, null, null, null, null);
    }
}
