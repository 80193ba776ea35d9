using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using JallaTia.Data.Datenrücktransport.SignalrClient;

namespace JallaTia.Data.Datenrücktransport
{
	/// <summary>
	/// Connection to the order server (PRIRILOR) through the SignalR tunnel of its hub. The base
	/// address may carry "?servertoken=..." (see IxritraTunnelSignalR_Client.BaseAddress).
	/// </summary>
	public class PRIRILOR_Connect : IDisposable
	{
		private readonly IxritraTunnelSignalR_Client _tunnel;

		public PRIRILOR_Connect(string BaseAddress, HttpClientHandler HttpClientHandler)
		{
			_tunnel = new IxritraTunnelSignalR_Client();
			_tunnel.BaseAddress = new Uri(BaseAddress);
			_tunnel.HttpMessageHandler = HttpClientHandler;
		}

		public void SetUserToken(string UserToken)
		{
			_tunnel.UserToken = UserToken;
		}

		/// <summary>
		/// Asks the server through the tunnel whether it knows the user token; cancelling the
		/// token source ends the wait.
		/// </summary>
		public async Task<bool> IstAuthentifiziertAsync(CancellationTokenSource cancellationTokenSource)
		{
			return await _tunnel.AnfrageStellenAsync<bool>("api/", "Authentifizierung/IstAuthentifiziert").WaitAsync(cancellationTokenSource.Token);
		}

		public void Dispose()
		{
			_tunnel._signalr?.DisposeAsync().AsTask().GetAwaiter().GetResult();
		}
	}
}
