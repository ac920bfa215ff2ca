/*
 * Appends event log entries, lists them, marks them sent by a single string of ids, deletes by id
 * or time, and finds the latest entry per source and code.
 */
using System;
using System.Collections.Generic;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects.Event;

namespace Interfaces.DB
{
	public interface IDBEventManager
	{
		void AddToEventLog(EventSource eventSource, EventCode eventCode, string binData);

		List<EventLog> EventLogs { get; }

		void MarkEventLogsAsSent(string eventLogIds);

		void DeleteEventLogEntry(int eventLogId);

		void DeleteEventLogEntry(DateTime dateTime);

		EventLog GetLastEvent(EventSource eventSource, EventCode eventCode);
	}
}
