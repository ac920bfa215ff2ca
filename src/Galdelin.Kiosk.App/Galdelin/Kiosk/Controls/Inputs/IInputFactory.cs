/*
 * Gives the settings of a named input (e.g. "AgreementID", "Phone") of the current service, or of
 * the service with the given id; never null.
 */
using Galdelin.Kiosk.Controls.Inputs.Factory.Data;

namespace Galdelin.Kiosk.Controls.Inputs;

public interface IInputFactory
{
    InputParamData GetInputConfig(string inputName, int? serviceId = null);
}
