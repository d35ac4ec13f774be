//
// CLASS: SocketClient - a TCP connection that the debug output is sent over
//

using System;
using System.Net.Sockets;
using System.Text;

namespace WinPhoneRunnerAppInterop
{
    public class SocketClient
    {
        private Socket m_socket;

        // answers "Success", or why the connection failed
        public string Connect(string _hostName, int _portNumber)
        {
            m_socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                m_socket.Connect(_hostName, _portNumber);
                return "Success";
            }
            catch (SocketException e)
            {
                Close();
                return e.Message;
            }
        }

        // answers "Success", or why the send failed
        public string Send(string _data)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(_data);
                m_socket.Send(bytes);
                return "Success";
            }
            catch (SocketException e)
            {
                return e.Message;
            }
        }

        // discards what the peer has sent
        public void FlushInput()
        {
            while (m_socket.Available > 0)
            {
                m_socket.Receive(new byte[m_socket.Available]);
            }
        }

        public void Close()
        {
            m_socket.Close();
        }
    }
}
