/*
 * Checks that ExceptionHandler neither logs nor shows anything for a null exception, a
 * TargetInvocationException without an inner exception, or an unhandled-exception event whose
 * object is not an Exception.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using MelmeVex.Exceptions;
using NLog;
using NLog.Targets;
using Xunit;

namespace MelmeVex.Tests
{
    public class ExceptionHandlerTests
    {
        [Fact]
        public async Task NothingToReport_IsNeitherLoggedNorShown()
        {
            var memory = new MemoryTarget();
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(memory, LogLevel.Trace);
            var handler = new ExceptionHandler();

            // A message box would block, so the calls must come back on their own.
            Task handled = Task.Run(() =>
            {
                handler.HandleException(null);
                handler.HandleException(new TargetInvocationException(null));
                handler.HandleDomainException(null, new UnhandledExceptionEventArgs("not an exception", false));
            });
            // After five seconds WhenAny returns the delay task instead, which fails this
            // assertion.
            Assert.Same(handled, await Task.WhenAny(handled, Task.Delay(5000)));
            Assert.Empty(memory.Logs);
        }
    }
}
