/*
 * Event arguments for validation results and messages. ValidationEventArgs exposes the members of
 * a wrapped OutValidateArgs together with the ValidationParam that was validated, and falls back
 * to defaults when no result object was given. MessageEventArgs carries a numeric message id.
 */
using Garvifen.BusinessObjects.NonCashPayments;
using Garvifen.BusinessObjects.Validation;

namespace Garvifen.BusinessObjects.Payments
{
    /// <summary>
    /// Аргументы валидации
    /// </summary>
    public class ValidationEventArgs : EventArgs
    {
        /// <summary>
        /// Only args is checked before use; param is just handed back. A null args reads as
        /// ValidateResult false, with Vars, ValidateMessage, FinMonValidateArgs and
        /// AllowVerification all null.
        /// </summary>
        private readonly OutValidateArgs args;
        private readonly ValidationParam param;

        public ValidationEventArgs(OutValidateArgs args,ValidationParam param)
        {
            this.args = args;
            this.param = param;
        }
        
        /// <summary>
        /// Результат валидации
        /// </summary>
        public bool ValidateResult { get { return args != null ? args.ValidateResult : false; } }
        /// <summary>
        /// Параметры с результирующим платежом
        /// </summary>
        public List<Variable> Vars { get { return args != null ? args.Vars : null; } }
        /// <summary>
        /// Сообщение об ошибке в формате json
        /// </summary>
        public string ValidateMessage { get { return args != null ? args.ValidateMessage : null; } }
        /// <summary>
        /// Параметры валидации
        /// </summary>
        public ValidationParam ValidationParameters
        {
            get
            {
                return param;
            }
        }

        public FinMonValidateArgs FinMonValidateArgs
        {
            get
            {
                return args?.FinMonValidateArgs;
            }
        }

        public bool? AllowVerification => args?.AllowVerification;
    }

    /// <summary>
    ///  Сообщение
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// UID сообщения
        /// </summary>
        public int Message { get; set; }
        /// <summary>
        /// The id goes into Message; no lookup of message text happens here.
        /// </summary>
        public MessageEventArgs(int uid)
        {
            Message = uid;
        }
    }
}
