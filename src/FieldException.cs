using System;
using UnityEngine;

namespace VicBoss;

// This exception class is used for throwing exceptions whilst capturing the argument it was used for
public class FieldException : Exception
{
    /// <summary>
    /// The message names the failing skin field; the cause stays as the inner exception for
    /// logging.
    /// </summary>
    public FieldException(string message, Exception? innerException) : base(message, innerException)
    {

    }
}

// This exception is used to more accurately throw a message that the exact index doesn't exist rather than just the property
public class ElementException : Exception
{
    public int Index { get; }

    public ElementException(int index, string message) : base(message)
    {
        Index = index;
    }
}
