/*
 * Reads kiosk properties by name or by KioskPropertyKeys, optionally with timestamps, writes them
 * singly or in bulk, and holds map data and the collector.
 */
using System;
using System.Collections.Generic;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Map;

namespace Interfaces.DB
{
	public interface IDBKioskData
	{
		int KioskPropertiesCount { get; }

		bool CanBeEncashedWithoutCassette { get; }

		KioskMap MapData { get; }

		string GetKioskProperty(string name);

		string GetKioskProperty(KioskPropertyKeys prop);

		/// <summary>
		/// A call with only prop binds to the one-argument overload, because C# prefers the
		/// candidate that needs no default arguments.
		/// </summary>
		string GetKioskProperty(KioskPropertyKeys prop, string defValue = null);

		string GetKioskProperty(string name, out DateTime? timeStamp);

		string GetKioskProperty(KioskPropertyKeys prop, out DateTime? timeStamp);

		bool UpdateKioskProperty(string key, string value, bool setTimeStamp = false);

		void UpdateKioskProperties(IDictionary<string, string> properties);

		void SetMapData(byte[] data);

		Collector GetKioskCollector();

		bool HasKey(string key);

		event EventHandler KioskPropertiesUpdated;

		void UpdateKioskPropertyTimeStamp(KioskPropertyKeys prop);

		void UpdateKioskPropertyTimeStamp(string key);
	}
}
