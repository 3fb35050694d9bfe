/*
 * Gives the current Unix time in seconds, cast from long to int.
 */
using System;

public class TimeHelp
{
    /// <summary>Seconds since 1970-01-01 UTC.</summary>
    public static int GetTimeStampSecond()
    {
        return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}
