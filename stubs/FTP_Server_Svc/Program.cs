// Stand-in for FTP_Server_Svc.exe, the FTP service itself: a separate program that is not here.
// It reads Port from the settings file beside it, listens on that port on all addresses, answers
// each connection with an FTP 220 greeting and runs until it is ended.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace FTP_Server_Svc
{
    class Program
    {
        static void Main()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FTP_Server_Config.xml"));
            int port = int.Parse(xmlDoc.DocumentElement.SelectSingleNode("Port").InnerText);

            TcpListener listener = new TcpListener(IPAddress.Any, port);
            listener.Start();

            byte[] greeting = Encoding.ASCII.GetBytes("220 SYTEBEX FTP Server ready.\r\n");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    client.GetStream().Write(greeting, 0, greeting.Length);
                }
            }
        }
    }
}
