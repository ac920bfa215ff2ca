/*
 * Reads and writes byte ranges on a serial port, and is IDisposable.
 */
using System;

namespace Interfaces.CashValidator
{
	public interface IComPortManipulator  : IDisposable
	{
		int ReadFromSerialPort(ref byte[] buffer, int offset, int count);

		void WriteToSerialPort(byte[] buffer, int offset, int count);
	}
}
