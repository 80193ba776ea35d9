// Stand-in for Android.App of Mono.Android: the activity with its life cycle (driven by stubs/AndroidHost)
// and the application context.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
	public class Application : Context
	{
		private static readonly Application _kontext = new Application();

		public static Context Context => _kontext;
	}

	public class Activity : Context
	{
		public override Context ApplicationContext => Application.Context;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnNewIntent(Intent intent)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
		}

		/// <summary>Host entry points: Android calls the protected life cycle methods this way.</summary>
		public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

		public void PerformStart() => OnStart();

		public void PerformResume() => OnResume();

		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}
}
