// Stands in for Tmds.MDns (ServiceBrowser, ServiceAnnouncement, ServiceAnnouncementEventArgs), as 005
// EMLID_RS3_WIFI.SucheGeräteAsync browses for "_reach._tcp". It hands on to Makaretu.Dns.Multicast: a PTR query
// for the service type, the instances' SRV records give host and port, their A/AAAA records the addresses; each
// instance is announced once it has an address.
using Makaretu.Dns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace Tmds.MDns
{
	public class ServiceAnnouncement
	{
		public string Instance { get; internal set; }
		public string Type { get; internal set; }
		public string Hostname { get; internal set; }
		public ushort Port { get; internal set; }
		public IList<IPAddress> Addresses { get; } = new List<IPAddress>();
	}

	public class ServiceAnnouncementEventArgs : EventArgs
	{
		public ServiceAnnouncementEventArgs(ServiceAnnouncement announcement)
		{
			Announcement = announcement;
		}

		public ServiceAnnouncement Announcement { get; }
	}

	public class ServiceBrowser
	{
		private readonly object locker = new object();
		private readonly Dictionary<string, ServiceAnnouncement> instances = new Dictionary<string, ServiceAnnouncement>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> announced = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, HashSet<IPAddress>> hostAddresses = new Dictionary<string, HashSet<IPAddress>>(StringComparer.OrdinalIgnoreCase);
		private MulticastService mdns;
		private SynchronizationContext synchronizationContext;
		private string serviceName;
		private string serviceType;

		public event EventHandler<ServiceAnnouncementEventArgs> ServiceAdded;

		public bool IsBrowsing => mdns != null;

		public void StartBrowse(string serviceType, bool useSynchronizationContext = true)
		{
			StartBrowse(serviceType, useSynchronizationContext ? SynchronizationContext.Current : null);
		}

		public void StartBrowse(string serviceType, SynchronizationContext synchronizationContext)
		{
			if (mdns != null)
				throw new InvalidOperationException("Already browsing");

			this.serviceType = serviceType;
			this.serviceName = serviceType.TrimEnd('.') + ".local";
			this.synchronizationContext = synchronizationContext;
			mdns = new MulticastService();
			mdns.AnswerReceived += OnAnswerReceived;
			mdns.Start();
			mdns.SendQuery(serviceName, DnsClass.IN, DnsType.PTR);
		}

		public void StopBrowse()
		{
			MulticastService service = mdns;
			mdns = null;
			if (service == null)
				return;
			service.AnswerReceived -= OnAnswerReceived;
			service.Stop();
			service.Dispose();
		}

		private void OnAnswerReceived(object sender, MessageEventArgs e)
		{
			List<ServiceAnnouncement> neu = new List<ServiceAnnouncement>();
			List<string> fehlendeHosts = new List<string>();
			lock (locker)
			{
				IEnumerable<ResourceRecord> records = e.Message.Answers.Concat(e.Message.AdditionalRecords);

				foreach (AddressRecord a in records.OfType<AddressRecord>())
				{
					string host = Name(a.Name);
					if (!hostAddresses.TryGetValue(host, out HashSet<IPAddress> set))
						hostAddresses[host] = set = new HashSet<IPAddress>();
					set.Add(a.Address);
				}

				foreach (PTRRecord ptr in records.OfType<PTRRecord>().Where(x => string.Equals(Name(x.Name), serviceName, StringComparison.OrdinalIgnoreCase)))
				{
					string instance = Name(ptr.DomainName);
					if (!instances.ContainsKey(instance))
						instances[instance] = new ServiceAnnouncement { Instance = instance, Type = serviceType };
				}

				foreach (SRVRecord srv in records.OfType<SRVRecord>())
				{
					if (instances.TryGetValue(Name(srv.Name), out ServiceAnnouncement announcement))
					{
						announcement.Hostname = Name(srv.Target);
						announcement.Port = srv.Port;
					}
				}

				foreach (ServiceAnnouncement announcement in instances.Values)
				{
					if (announcement.Hostname == null || announced.Contains(announcement.Instance))
						continue;
					if (hostAddresses.TryGetValue(announcement.Hostname, out HashSet<IPAddress> addresses) && addresses.Count > 0)
					{
						foreach (IPAddress address in addresses)
							announcement.Addresses.Add(address);
						announced.Add(announcement.Instance);
						neu.Add(announcement);
					}
					else
						fehlendeHosts.Add(announcement.Hostname);
				}

				foreach (string instance in instances.Keys.Where(x => instances[x].Hostname == null))
					mdns?.SendQuery(instance, DnsClass.IN, DnsType.SRV);
			}

			foreach (string host in fehlendeHosts.Distinct())
				mdns?.SendQuery(host, DnsClass.IN, DnsType.A);

			foreach (ServiceAnnouncement announcement in neu)
			{
				ServiceAnnouncementEventArgs args = new ServiceAnnouncementEventArgs(announcement);
				if (synchronizationContext != null)
					synchronizationContext.Post(_ => ServiceAdded?.Invoke(this, args), null);
				else
					ServiceAdded?.Invoke(this, args);
			}
		}

		private static string Name(DomainName name) => name.ToString().TrimEnd('.');
	}
}
