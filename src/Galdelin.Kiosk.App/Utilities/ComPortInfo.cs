/*
 * Lists serial port names for the current platform. On Linux, GetComPortsInfoSafe runs dmesg
 * through bash and turns every ttyS, ttyUSB or ttyACM name in the kernel log into a /dev path, so
 * only ports the kernel has reported appear. Elsewhere, and always in GetComPortsInfoUnsafe, the
 * names come straight from SerialPort.GetPortNames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Utilities
{
	public class ComPortInfo
	{
		public string Name { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// The platform check is made on every call, so the result always reflects the current
		/// kernel log or port list.
		/// </summary>
		public static IEnumerable<string> GetComPortsInfoSafe()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return GetActiveTtySPortsFromDmesg();
			}
			return SerialPort.GetPortNames();
		}

		public static IEnumerable<string> GetComPortsInfoUnsafe()
		{
			return SerialPort.GetPortNames();
		}

		private static IEnumerable<string> GetComPortsLinux()
		{
			var ttyS = Directory.GetFiles("/dev/").Where(f =>
				f.StartsWith("/dev/ttyS") ||
				f.StartsWith("/dev/ttyUSB") ||
				f.StartsWith("/dev/ttyACM"));
			return ttyS;
		}

		private static string[] GetActiveTtySPortsFromDmesg()
		{
			var psi = new ProcessStartInfo
			{
				FileName = "/bin/bash",
				Arguments = "-c \"dmesg | grep tty\"",

				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				CreateNoWindow = true
			};

			var process = new Process { StartInfo = psi };
			process.Start();

			try
			{
				process.StandardInput.Close();
			}
			catch
			{
			}

			var errorTask = process.StandardError.ReadToEndAsync();
			var output = process.StandardOutput.ReadToEnd();
			var error = errorTask.Result;

			process.WaitForExit();
			process.Dispose();

			// A name can appear anywhere in a line and a line may hold several, since every match
			// is taken, not only the first.
			var regex = new Regex(@"tty(?:S|USB|ACM)\d+", RegexOptions.Compiled);

			// A line mentioning ttyS0 yields "/dev/ttyS0". A port named on many log lines appears
			// once, in the order it first appears.
			var result = output
				.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)
				.SelectMany(line => regex.Matches(line)
					.Select(m => $"/dev/{m.Value}"))
				.Distinct()
				.ToArray();

			return result;
		}
	}
}
