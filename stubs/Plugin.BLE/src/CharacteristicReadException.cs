// Stands in for Plugin.BLE.Abstractions.Exceptions.CharacteristicReadException (005 ExtensionException.cs tests
// for it to sort out read failures of a BLE characteristic).
using System;

namespace Plugin.BLE.Abstractions.Exceptions
{
	public class CharacteristicReadException : Exception
	{
		public CharacteristicReadException(string message) : base(message)
		{
		}

		public CharacteristicReadException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
