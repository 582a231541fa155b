using System;
using System.Windows.Forms;
using System.Threading;

namespace Torleria.OPC.Generation8
{
    /// <summary>
    /// Error type for failures in the serial-port receive thread.
    /// </summary>
    class CommPortException : ApplicationException
    {
        public CommPortException(string desc)
        {
            new ApplicationException("Receive Thread Exception");
        }

        public CommPortException(Exception e)
        {
            new ApplicationException("Receive Thread Exception", e);
        }
    };
}
