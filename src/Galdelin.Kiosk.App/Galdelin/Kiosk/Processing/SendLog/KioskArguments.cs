/*
 * Parses a semicolon-separated list of name=value pairs into a dictionary keyed by lower-cased
 * name, and lets subscribers vet, drop or reject each pair while it is parsed. Setting RawArgs,
 * including through the constructor, reparses at once and replaces the whole dictionary. Lookups
 * by name or by position return null instead of throwing. Parse failures use a small exception
 * chain: a general exception carries the raw string, a token exception adds the bad token, and an
 * argument exception adds the name and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galdelin.Kiosk.Processing.SendLog;


public class KioskArguments
{
    private string _rawArg;

    private Dictionary<string, string> parsedArgs;

    /// <summary>
    /// Handlers attached after construction miss this first parse and run only on later RawArgs
    /// assignments.
    /// </summary>
    public KioskArguments(string rawArgs)
    {
        RawArgs = rawArgs;
    }

    public string RawArgs
    {
        get => _rawArg;
        set
        {
            _rawArg = value;
            ParseRawArgs();
        }
    }

    /// <summary>
    /// The name is lower-cased to match the stored keys, so lookups ignore case; a missing or null
    /// name is caught and yields null.
    /// </summary>
    public virtual string this[string name]
    {
        get
        {
            try
            {
                return parsedArgs[name.ToLower()];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Walks the dictionary's enumeration to the given position; an index past the end yields null,
    /// while Skip treats a negative index as zero.
    /// </summary>
    public virtual string this[int index]
    {
        get
        {
            try
            {
                var soughtPair = parsedArgs.Skip(index).First();
                return soughtPair.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    protected virtual void ParseRawArgs()
    {
        // A null raw string gives no tokens and an empty dictionary; empty segments such as those
        // in ";;" are dropped.
        var tokens = _rawArg?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();

        // Assigned before the loop, so if a later step throws, the indexers see only the pairs
        // parsed up to that point while RawArgs already returns the new string.
        parsedArgs = new Dictionary<string, string>();

        foreach (var token in tokens)
        {
            // Empty pieces are dropped, so "a==b" still gives two parts, while "a=" or a value
            // holding another '=', as in "a=b=c", fails the count check below.
            var values = token.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

            if (values.Length != 2)
            {
                throw new KioskArgumentsTokenException("Формат пары аргументов должен быть <Имя>=<Значение>", _rawArg, token);
            }

            // Both sides are trimmed and the key lower-cased, so " Port = 80 " is stored as port
            // with value 80.
            var key = values[0].Trim().ToLower();
            var value = values[1].Trim();

            var eventArgs = new KioskArgumentsValidatorArgs(key, value);
            // Handlers run synchronously before the pair is stored; a set Exception aborts the
            // whole parse with that exception, and a set Skip leaves the pair out.
            OnValidateArgument(eventArgs);

            if (eventArgs.Exception != null)
            {
                throw eventArgs.Exception;
            }

            if (!eventArgs.Skip)
            {
                try
                {
                    // A repeated key, including one differing only in case, makes Add throw; the
                    // error is wrapped together with the token, key and value.
                    parsedArgs.Add(key, value);
                }
                catch (Exception addException)
                {
                    var improvedTokenEx = new KioskArgumentsArgsException("Исключение при добавлении пары аргументов во внутреннюю коллекцию", RawArgs, token, key, value, addException);
                    throw improvedTokenEx;
                }
            }
        }
    }

    public event KioskArgumentsValidatorHandler OnValidatingArgs;

    private void OnValidateArgument(KioskArgumentsValidatorArgs kioskArgumentsValidatorArgs)
    {
        OnValidatingArgs?.Invoke(this, kioskArgumentsValidatorArgs);
    }
}


/// <summary>
/// Name and value are fixed; Exception and Skip are the handlers' outputs, read back once every
/// handler has run.
/// </summary>
public class KioskArgumentsValidatorArgs : EventArgs
{
    public string ArgumentName { get; private set; }
    public string ArgumentValue { get; private set; }

    public Exception Exception { get; set; }

    public bool Skip { get; set; }

    public KioskArgumentsValidatorArgs(string argumentName, string argumentValue)
    {
        ArgumentName = argumentName;
        ArgumentValue = argumentValue;
    }
}


public delegate void KioskArgumentsValidatorHandler(object sender, KioskArgumentsValidatorArgs e);


public class KioskArgumentsGeneralException : Exception
{
    public KioskArgumentsGeneralException() : base("Общее исключение аргументов возникло")
    {
    }

    public KioskArgumentsGeneralException(string message) : base(message)
    {
    }

    public KioskArgumentsGeneralException(string message, string rawargs) : base(message)
    {
        RawArgs = rawargs;
    }

    public KioskArgumentsGeneralException(Exception innerException) : base("Общее исключение аргументов возникло", innerException)
    {
    }

    public KioskArgumentsGeneralException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public KioskArgumentsGeneralException(string message, string rawargs, Exception innerException) : base(message, innerException)
    {
        RawArgs = rawargs;
    }

    public string RawArgs { get; private set; }
}


public class KioskArgumentsTokenException : KioskArgumentsGeneralException
{
    public KioskArgumentsTokenException(string message, string rawArgs, string token) : base(message, rawArgs)
    {
        Token = token;
    }

    public KioskArgumentsTokenException(string rawArgs, string token) : this("Неверный токен среди аргументов", rawArgs, token) { }

    public KioskArgumentsTokenException(string message, string rawArgs, string token, Exception innerException) : base(message, rawArgs, innerException)
    {
        Token = token;
    }

    public KioskArgumentsTokenException(string rawArgs, string token, Exception innerException) : this("Неверный токен среди аргументов", rawArgs, token, innerException) { }

    public string Token { get; private set; }
}


public class KioskArgumentsArgsException : KioskArgumentsTokenException
{
    public KioskArgumentsArgsException(string mesasge, string rawArgs, string token, string argumentName, string argumentValue) : base(mesasge, rawArgs, token)
    {
        ArgumentName = argumentName;
        ArgumentValue = argumentValue;
    }

    public KioskArgumentsArgsException(string rawArgs, string token, string argumentName, string argumentValue) : this("Неверный токен среди аргументов", rawArgs, token, argumentName, argumentValue) { }

    public KioskArgumentsArgsException(string mesasge, string rawArgs, string token, string argumentName, string argumentValue, Exception innerException) : base(mesasge, rawArgs, token, innerException)
    {
        ArgumentName = argumentName;
        ArgumentValue = argumentValue;
    }

    /// <summary>
    /// Leaves RawArgs and Token null.
    /// </summary>
    public KioskArgumentsArgsException(string message, string argumentName, string argumentValue, Exception innerException) : this(message, null, null, argumentName, argumentValue, innerException) { }

    public KioskArgumentsArgsException(string rawArgs, string token, string argumentName, string argumentValue, Exception innerException) : this("Неверный токен среди аргументов", rawArgs, token, argumentName, argumentValue, innerException) { }

    public string ArgumentName { get; private set; }
    public string ArgumentValue { get; private set; }
}
