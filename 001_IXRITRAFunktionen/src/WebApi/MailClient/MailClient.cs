using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXRITRA.Funktionen.WebApi.MailClient
{
	/// <summary>
	/// Mailadresse mit optionalem Anzeigenamen
	/// </summary>
	public class MailAddress
	{
		public MailAddress(string Address) : this(Address, null)
		{
		}

		public MailAddress(string Address, string DisplayName)
		{
			this.Address = Address;
			this.DisplayName = DisplayName;
		}

		public string Address { get; }

		public string DisplayName { get; }
	}

	/// <summary>
	/// Dateianhang; die Datei wird beim Senden gelesen
	/// </summary>
	public class Attachment
	{
		public Attachment(string Pfad)
		{
			this.Pfad = Pfad;
		}

		public string Pfad { get; }
	}

	/// <summary>
	/// Mail an die Web-API
	/// </summary>
	public class MailMessage
	{
		public MailAddress Empfänger { get; set; }
		public MailAddress Sender { get; set; }
		public string Betreff { get; set; }
		public string Body { get; set; }
		public List<Attachment> Attachments { get; } = new List<Attachment>();
	}

	/// <summary>
	/// Sendet Mails über die Web-API (POST mail)
	/// </summary>
	public static class MailClient
	{
		public enum eMailResponseStatus
		{
			MailSent,
			MailNotSent,
			Error
		}

		/// <summary>
		/// Die Fehler der Sendeversuche, der letzte zuletzt
		/// </summary>
		public static List<Exception> exceptions { get; } = new List<Exception>();

		public static async Task<eMailResponseStatus> SendMailAsync(MailMessage Nachricht)
		{
			try
			{
				string json = JsonConvert.SerializeObject(new
				{
					Sender = Nachricht.Sender?.Address,
					SenderName = Nachricht.Sender?.DisplayName,
					Empfänger = Nachricht.Empfänger?.Address,
					EmpfängerName = Nachricht.Empfänger?.DisplayName,
					Nachricht.Betreff,
					Nachricht.Body,
					Anhänge = Nachricht.Attachments.Select(a => new { Name = Path.GetFileName(a.Pfad), Daten = File.ReadAllBytes(a.Pfad) }).ToList()
				});
				using (var client = new WebApiClient())
				using (var antwort = await client.PostAsync("mail", new StringContent(json, Encoding.UTF8, "application/json")))
				{
					if (antwort.IsSuccessStatusCode) return eMailResponseStatus.MailSent;
					exceptions.Add(new HttpRequestException("Mail nicht gesendet: " + (int)antwort.StatusCode + " " + antwort.ReasonPhrase));
					return eMailResponseStatus.MailNotSent;
				}
			}
			catch (Exception ex)
			{
				exceptions.Add(ex);
				return eMailResponseStatus.Error;
			}
		}
	}
}
