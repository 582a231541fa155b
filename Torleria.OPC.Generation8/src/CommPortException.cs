/*
 * Defines an ApplicationException subclass created from either a message text or an inner
 * exception.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace Torleria.OPC.Generation8
{
    class CommPortException : ApplicationException
    {
        public CommPortException(string desc) : base(desc)
        {
            new ApplicationException("Receive Thread Exception");
        }

        /// <summary>
        /// Uses a fixed message and keeps e as the inner exception.
        /// </summary>
        public CommPortException(Exception e) : base("Receive Thread Exception", e)
        {
            new ApplicationException("Receive Thread Exception", e);
        }
    };
}
