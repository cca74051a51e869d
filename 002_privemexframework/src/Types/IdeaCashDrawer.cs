using System;
using System.IO.Ports;

namespace Privemex.Framework
{
    /// <summary>Opens the cash drawer wired to a serial port (or to the receipt printer's port) with the ESC/POS kick command.</summary>
    public static class IdeaCashDrawer
    {
        static readonly byte[] Kick = { 27, 112, 0, 25, 250 };

        /// <summary>Sends the kick to the port, e.g. "COM1"; no port set means no drawer. False when the port cannot be opened.</summary>
        public static bool OpenCashDrawer(string port)
        {
            if (string.IsNullOrWhiteSpace(port)) return false;
            try
            {
                using (var serial = new SerialPort(port.Trim(), 9600, Parity.None, 8, StopBits.One))
                {
                    serial.Open();
                    serial.Write(Kick, 0, Kick.Length);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
