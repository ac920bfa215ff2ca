/*
 * A named, typed service parameter with a string or nullable numeric value, plus an
 * InnerParameters list of the same interface.
 */
using System.Collections.Generic;

namespace Interfaces.ClientService.Data
{
	public interface IServiceParameter
	{
		int ParameterId { get; }
		int Type { get; }
		string Name { get; }
		string StringValue { get; }
		bool IsImage { get; }
		decimal? NumberValue { get; }
		bool IsComplex { get; }
		List<IServiceParameter> InnerParameters { get; }
	}
}
