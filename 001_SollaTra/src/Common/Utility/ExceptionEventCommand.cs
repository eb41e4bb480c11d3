/*
 * Wraps a CommonException in event arguments and raises it to whatever handlers are subscribed to
 * OnExceptionCommand.
 */
using System;

namespace SollaTra.Common.Utility
{
    internal class ExceptionCommandEventArgs : EventArgs
    {
        private readonly CommonException exception;

        public ExceptionCommandEventArgs(CommonException ex)
        {
            this.exception = ex;
        }

        public CommonException Exception
        {
            get { return this.exception; }
        }
    }

    internal class ExceptionEventCommand
    {
        public event ExceptionCommandHandle OnExceptionCommand;

        public void ExceptionCommand(ExceptionCommandEventArgs e)
        {
            // The null check makes raising the event with no subscribers do nothing instead of
            // throwing.
            if (OnExceptionCommand != null)
            {
                this.OnExceptionCommand(e);
            }
        }
    }
}
