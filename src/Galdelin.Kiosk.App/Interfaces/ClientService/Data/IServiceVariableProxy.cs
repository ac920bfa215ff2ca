/*
 * Gives name-keyed access to a list of Variable objects; the second indexer is write-only and adds
 * a VariableType, and ValueFor and JsonValueFor accept only reference types.
 */
using System;
using System.Collections.Generic;
using Galdelin.Kiosk.Data.Enums;
using Garvifen.BusinessObjects;

namespace Interfaces.ClientService.Data
{
	public interface IServiceVariableProxy
	{
		IList<Variable> Variables { get; }

		object this[string name] { get; set; }

		object this[string name, VariableType type] { set; }

		T ValueFor<T>(string name) where T : class;

		bool HasVariable(string name);

		bool HasVariable<T>(string name, T value);

		bool HasNotNullVariable(string name);

		bool Remove(string name);

		void RemoveWhere(Func<Variable, bool> expr);

		T JsonValueFor<T>(string name) where T : class;
	}
}
