using System;
using Microsoft.AspNetCore.SignalR.Client;

namespace JallaTia.Data.Datenrücktransport.SignalrClient
{
	/// <summary>
	/// Reconnects without end, every Konstanten.ReconnectZeitspanne.
	/// </summary>
	public class UnendlicheRetryPolicy : IRetryPolicy
	{
		public TimeSpan? NextRetryDelay(RetryContext retryContext)
		{
			return Konstanten.ReconnectZeitspanne;
		}
	}
}
