/*
 * Handles unhandled-exception events, matching UnhandledExceptionEventHandler's signature, by
 * storing the exception's full text with a fatal-error prefix in Program.debugMessage.
 */
using System;
using MooXna.MooNet;

namespace MooXna.MooNet
{
    public static class MooError
    {
        public static void blastError(object sender, UnhandledExceptionEventArgs e)
        {
            Program.debugMessage = "FATAL ERROR: " + ((Exception)e.ExceptionObject).ToString();
        }

        public static void blastLine(string value)
        {
        }

    }
}
