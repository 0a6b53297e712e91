/*
 * Holds the application context, title, icon and exception handler as static settable properties
 * shared program-wide.
 */
using System.Drawing;
using MelmeVex.Exceptions;

namespace MelmeVex
{
    public static class Runtime
    {
        public static ApplicationContext ApplicationContext { get; set; }

        public static string ApplicationTitle { get; set; }

        public static Icon ApplicationIcon { get; set; }

        public static ExceptionHandler ExceptionHandler { get; set; }
    }
}
