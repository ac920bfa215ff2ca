/*
 * The server's answer to an account validation: the verdict, its message, the variables to merge
 * into the payment, the financial-monitoring limits, whether verification is allowed and the
 * payment details to hide from the client. The indexer reads or writes one of the returned
 * variables by name, adding it when missing.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garvifen.BusinessObjects.NonCashPayments
{
    public class OutValidateArgs
    {
        public bool ValidateResult { get; set; }

        public string ValidateMessage { get; set; }

        public List<Variable> Vars { get; set; }

        public FinMonValidateArgs FinMonValidateArgs { get; set; }

        public bool? AllowVerification { get; set; }

        public List<string> HiddenDetails { get; set; }

        public object this[string name]
        {
            get => Vars?.FirstOrDefault(v => v.Name == name)?.Value;
            set
            {
                Vars ??= new List<Variable>();
                var variable = Vars.FirstOrDefault(v => v.Name == name);
                if (variable == null)
                    Vars.Add(new Variable(name) { Value = value });
                else
                    variable.Value = value;
            }
        }
    }
}
