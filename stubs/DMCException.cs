// Stand-in for the Galil DMC driver's exception (Galil.DMCException): the driver is not on these
// machines. Thrown by the DMCAPI stand-in when a call can't reach the controller.
using System;

namespace Galil
{
    public class DMCException : Exception
    {
        public DMCException(string message)
            : base(message)
        {
        }
    }
}
