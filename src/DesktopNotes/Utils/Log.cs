/*
 * Writes console lines tagged with their level and coloured red for errors, yellow for warnings
 * and white for info. Each method resets the console colours after its line, so later output keeps
 * the default colours.
 */
using System;

namespace DesktopNotes.Utils
{
    internal class Log
    {
        public static void Error(string message)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("[ERROR - DesktopNotes] " + message);
            Console.ResetColor();
        }

        public static void Warning(string message)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine("[WARNING - DesktopNotes] " + message);
            Console.ResetColor();
        }

        public static void Info(string message)
        {
            Console.ForegroundColor = ConsoleColor.White;
            Console.WriteLine("[INFO - DesktopNotes] " + message);
            Console.ResetColor();
        }
    }
}
