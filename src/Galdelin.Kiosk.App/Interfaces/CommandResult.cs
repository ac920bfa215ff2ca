/*
 * Wraps the outcome of a device command as event arguments: either a success value or an error
 * type with its description.
 */
using System;

namespace Interfaces
{
    public class CommandResult<T> : EventArgs
    {

        /// <summary>
        /// Always marks the result as Ok.
        /// </summary>
        public CommandResult(T value, string description = null)
        {
            Result = OperationResult.Ok;
            Value = value;
            Description = description;
        }

        /// <summary>
        /// Value is never assigned here, so it keeps default(T), which is null for reference types.
        /// </summary>
        public CommandResult(string errorDescription, OperationResult errorType)
        {
            Result = errorType;
            Description = errorDescription;
        }

        public OperationResult Result { get; set; }

        public T Value { get; set; }

        public string Description { get; set; }
    }
}
