/*
 * Raised by the calculator when a bracket has no matching closer.
 */
using System;

public class BktException : Exception
{
    public BktException(string message) : base(message)
	{
	}
}
