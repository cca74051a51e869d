/*
 * Holds the connection details for a proxy server, including its login credentials.
 */
namespace Privemex.Framework
{
    public class ProxyServerClass
    {
        public string Address;
        public int Port;
        public string Login;
        public string Password;
    };



}
