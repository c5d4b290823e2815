using System;
using System.IO.Ports;

namespace BELNONIA
{
    /// <summary>
    /// The serial port SerialCom talks through. A read that times out returns 0 bytes instead of
    /// throwing; SerialCom decides through its read-timeout flag when an empty read ends the wait.
    /// </summary>
    public class Win32SerialPort : SerialPort
    {
        public new int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                return base.Read(buffer, offset, count);
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }
    }
}
