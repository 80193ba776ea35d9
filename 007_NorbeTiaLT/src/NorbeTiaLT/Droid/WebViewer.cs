using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Webkit;
using NorbeTiaLT.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Java.Lang;

namespace NorbeTiaLT.Droid
{
    public class WebViewRender : WebViewRenderer
    {
        public WebViewRender(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement is WebViewer oldElement)
            {
                // Führe mit Android noch eben eine Hilfskonvertierung durch.
                // Android liefert ein Objekt vom Typ Java.Lang.String, C# geht hiermit gar natürlich nicht um
                // Wir haben ja nur Texte, also führen wir hier noch den finalen Schritt durch.
                oldElement.EvaluateJavascript = async (js) =>
              {
                  System.Threading.ManualResetEvent reset = new System.Threading.ManualResetEvent(false);
                  string response = string.Empty;
                  Device.BeginInvokeOnMainThread(() =>
                  {
                      this.Control?.EvaluateJavascript(js, new JavascriptCallback(r =>
                      {
                          response = r;
                          reset.Set();
                      }));
                  });
                  await System.Threading.Tasks.Task.Run(() => reset.WaitOne());
                  return response;
              };
            }
        }
    }

    class JavascriptCallback : Java.Lang.Object, IValueCallback
    {
        Action<string> _callback;

        public JavascriptCallback(Action<string> callback)
        {
            _callback = callback;
        }

        public void OnReceiveValue(Java.Lang.Object value)
        {
            _callback?.Invoke(Convert.ToString(value));
        }
    }
}
