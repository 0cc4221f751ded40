/*
 * Pairs a socket with a 100000-byte buffer allocated for each instance.
 */
namespace BrameRo
{
    public class StateObject
    {
        public System.Net.Sockets.Socket m_oSocket;
        public const int m_nBufferSize = 100000;
        public byte[] m_arBuffer = new byte[m_nBufferSize];
    }
}
