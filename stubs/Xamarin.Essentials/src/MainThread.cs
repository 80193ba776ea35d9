// Stand-in for Xamarin.Essentials MainThread: work is posted to the main looper, the host's UI thread.
// Without a host (no main looper) the calling thread counts as the main thread.
using System;
using System.Threading.Tasks;
using Android.OS;

namespace Xamarin.Essentials
{
	public static class MainThread
	{
		public static bool IsMainThread => Looper.MainLooper == null || Looper.MainLooper.IsCurrentThread;

		public static void BeginInvokeOnMainThread(Action action)
		{
			if (IsMainThread)
				action();
			else
				new Handler(Looper.MainLooper).Post(action);
		}

		public static Task InvokeOnMainThreadAsync(Action action)
		{
			if (IsMainThread)
			{
				action();
				return Task.CompletedTask;
			}
			var tcs = new TaskCompletionSource<bool>();
			BeginInvokeOnMainThread(() =>
			{
				try
				{
					action();
					tcs.TrySetResult(true);
				}
				catch (Exception ex)
				{
					tcs.TrySetException(ex);
				}
			});
			return tcs.Task;
		}

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
		{
			if (IsMainThread)
				return Task.FromResult(func());
			var tcs = new TaskCompletionSource<T>();
			BeginInvokeOnMainThread(() =>
			{
				try
				{
					tcs.TrySetResult(func());
				}
				catch (Exception ex)
				{
					tcs.TrySetException(ex);
				}
			});
			return tcs.Task;
		}

		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
		{
			if (IsMainThread)
				return funcTask();
			var tcs = new TaskCompletionSource<object>();
			BeginInvokeOnMainThread(async () =>
			{
				try
				{
					await funcTask().ConfigureAwait(false);
					tcs.TrySetResult(null);
				}
				catch (Exception ex)
				{
					tcs.TrySetException(ex);
				}
			});
			return tcs.Task;
		}

		public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
		{
			if (IsMainThread)
				return funcTask();
			var tcs = new TaskCompletionSource<T>();
			BeginInvokeOnMainThread(async () =>
			{
				try
				{
					tcs.TrySetResult(await funcTask().ConfigureAwait(false));
				}
				catch (Exception ex)
				{
					tcs.TrySetException(ex);
				}
			});
			return tcs.Task;
		}
	}
}
