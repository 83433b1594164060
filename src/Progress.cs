/*
 * Defines processing states; Generate returns only COMPLETE or CANCEL.
 */
using System;

public struct Progress
{
    public enum State : uint
    {
        READY = 0,
        PROCESSING = 1,
        COMPLETE = 2,
        CANCEL = 3
    }
}
