// Stands in for the Standard.Licensing package (License, Customer, LicenseAttributes, LicenseType).
// It reads the licence XML (<License><Type/><Customer><Name/></Customer><LicenseAttributes><Attribute name=""/>
// </LicenseAttributes><Signature/></License>); the signature check refuses every licence.
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Standard.Licensing
{
	public enum LicenseType
	{
		Trial = 1,
		Standard = 2
	}

	public class Customer
	{
		private readonly XElement element;

		internal Customer(XElement element)
		{
			this.element = element;
		}

		public string Name => element.Element("Name")?.Value;
	}

	public class LicenseAttributes
	{
		private readonly XElement element;

		internal LicenseAttributes(XElement element)
		{
			this.element = element;
		}

		public string Get(string key)
		{
			return element?.Elements("Attribute").FirstOrDefault(x => (string)x.Attribute("name") == key)?.Value;
		}
	}

	public class License
	{
		private readonly XElement xmlData;

		private License(XElement xmlData)
		{
			this.xmlData = xmlData;
		}

		public static License Load(string xmlString) => new License(XElement.Parse(xmlString, LoadOptions.None));

		public static License Load(Stream stream) => new License(XElement.Load(stream, LoadOptions.None));

		public LicenseType Type
		{
			get
			{
				string text = xmlData.Element("Type")?.Value;
				return System.Enum.TryParse(text, true, out LicenseType type) ? type : LicenseType.Trial;
			}
		}

		public Customer Customer
		{
			get
			{
				XElement element = xmlData.Element("Customer");
				return element == null ? null : new Customer(element);
			}
		}

		public LicenseAttributes AdditionalAttributes => new LicenseAttributes(xmlData.Element("LicenseAttributes"));

		public string Signature => xmlData.Element("Signature")?.Value;

		/// <summary>
		/// The maker's key pair is not to be had here, so no signature can be proven: every licence is refused.
		/// </summary>
		public bool VerifySignature(string publicKey) => false;

		public override string ToString() => xmlData.ToString();
	}
}
