/*
 * Lists button hashes and deletes a button by its id.
 */
using System.Collections.Generic;
using Garvifen.Common.BusinessObjects;

namespace Interfaces.DB
{
	public interface IDBButtonsManager
	{
		List<ButtonHash> GetButtonHashes();

		void DeleteButton(int buttonId);
	}
}
