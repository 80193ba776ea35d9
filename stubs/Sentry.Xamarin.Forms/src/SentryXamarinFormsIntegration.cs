// Stands in for Sentry.Xamarin.Forms (options.AddXamarinFormsIntegration(); 007 IxritraLogger). The integration
// adds a navigation breadcrumb for each page that appears in the Xamarin.Forms application, once the SDK runs
// (see Sentry.Xamarin: only with a DSN from SENTRY_DSN).
using Sentry.Integrations;
using Xamarin.Forms;

namespace Sentry
{
	public static class SentryXamarinOptionsExtensions
	{
		public static void AddXamarinFormsIntegration(this SentryXamarinOptions options)
		{
			options.AddIntegration(new XamarinFormsIntegration());
		}

		private sealed class XamarinFormsIntegration : ISdkIntegration
		{
			public void Register(IHub hub, SentryOptions options)
			{
				if (Application.Current != null)
					Application.Current.PageAppearing += (s, page) => hub.AddBreadcrumb(page.GetType().Name, "navigation", "navigation");
			}
		}
	}
}
