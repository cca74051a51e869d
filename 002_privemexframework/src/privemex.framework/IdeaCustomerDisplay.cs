using System;
using System.IO.Ports;
using System.Management;
using System.Windows.Forms;
using System.Windows;

namespace Privemex.Framework
{
    public class IdeaCustomerDisplay
    {
        private SerialPort sp;
        private IdeaMessage msg = new IdeaMessage();

        /// <summary>
        /// To program on Customer Display ie 2 lines of 20 x Char in green or Amber
        /// </summary>
        /// <remarks>
        /// Note only supports VFD Display we may need to add a code for OLED or LCD definition
        /// </remarks>
        /// <param name="PortName"></param>
        public IdeaCustomerDisplay(string PortName = "COM4")
        {
            sp = new SerialPort(PortName);
            sp.BaudRate = 9600;
            sp.Parity = Parity.None;
            sp.DataBits = 8;
            sp.StopBits = StopBits.One;
        }
        private string FromHex(string HexString)
        {
            return char.ConvertFromUtf32(Convert.ToInt32(HexString, 16));
        }
        public void ShowOnCustomerDisplay(string Line1, string Line2 = "", bool Line1Blinking = false)
        {
            try
            {
                sp.Open();
            }
            catch (Exception ex)
            {
                msg.MessageBox("Error: \n" + ex.Message, 10);
                return;
            }
            if (Line1.Length < 20) Line1 += new string(' ', 20 - Line1.Length);

            sp.WriteLine(FromHex("1B") + FromHex("40"));
            sp.WriteLine(FromHex("0C"));
            sp.WriteLine(FromHex("1B") + FromHex("45") + FromHex("58") + FromHex("30"));
            if (Line1Blinking)
            {
                sp.WriteLine(FromHex("1B") + FromHex("55") + Line1);
                sp.WriteLine(FromHex("1B") + FromHex("45") + FromHex("55") + FromHex("32")); // start Blinking
            }
            sp.WriteLine(FromHex("1B") + FromHex("55") + Line1);
            sp.WriteLine(FromHex("1B") + FromHex("44") + Line2);
            sp.Close();
        }
    }
}
