/*
 * Funnels exceptions from direct calls, AppDomain unhandled-exception events and Windows Forms
 * thread-exception events through one path: unwrap, log, then show. Each entry point passes the
 * exception through GetExceptionDetail, which drops nulls and peels one TargetInvocationException
 * layer so the invoked method's own error is reported. A null result ends handling silently;
 * otherwise the error is logged with the shared static NLog logger and shown in a message box
 * titled with Runtime.ApplicationTitle.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NLog;

namespace MelmeVex.Exceptions
{
    public class ExceptionHandler
    {
        /// <summary>
        /// Shared by all instances and assigned once in the static constructor, before any handler
        /// can run.
        /// </summary>
        static Logger Log;
        static ExceptionHandler()
        {
            Log = LogManager.GetCurrentClassLogger();
        }

        public void HandleException(Exception ex)
        {
            Exception detail = GetExceptionDetail(ex);
            if (detail == null)
            {
                return; // Some errors can be discarded for the expected behavior
            }
            LogException(detail, "{0}: {1}", detail.GetType(), detail.Message);
            DisplayException(detail);
        }

        public void HandleDomainException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e == null || e.ExceptionObject == null)
            {
                return;
            }
            // If ExceptionObject is not an Exception, the as cast yields null, so the event is
            // discarded the same way as a missing one.
            Exception detail = GetExceptionDetail(e.ExceptionObject as Exception);
            if (detail == null)
            {
                return; // Some errors can be discarded for the expected behavior
            }
            LogException(detail, "{0}: {1}", detail.GetType(), detail.Message);
            DisplayException(detail);
        }

        public void HandleThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Exception detail = GetExceptionDetail(e.Exception);
            if (detail == null)
            {
                return; // Some errors can be discarded for the expected behavior
            }
            LogException(detail, "{0}: {1}", detail.GetType(), detail.Message);
            DisplayException(detail);
        }

        public void LogException(Exception exception, string message, params object[] args)
        {
            // The message is expanded with string.Format first, so literal braces in it must be
            // doubled.
            Log.ErrorException(string.Format(message, args), exception);
        }

        public void DisplayException(Exception exception)
        {
            MessageBox.Show(exception.Message, Runtime.ApplicationTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private Exception GetExceptionDetail(Exception ex)
        {
            if (ex == null)
            {
                return null;
            }
            // Only one level is unwrapped; a wrapper with no inner exception yields null, and the
            // error is then discarded.
            if (ex is TargetInvocationException)
            {
                return ex.InnerException;
            }
            return ex;
        }
    }
}
