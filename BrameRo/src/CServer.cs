/*
 * Base for named, port-bound server connections that hold a socket, a list of host endpoints and a
 * login event, with a byte transform that reverses a buffer and masks each byte with a repeating
 * key.
 */
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Collections.Generic;

namespace BrameRo
{
	public abstract class CServer
	{
		public Socket m_oSocket;

		public string m_sName;
		public int m_nPort;

		protected List<IPEndPoint> m_arHostEndPoints;

		public ManualResetEvent m_oServerLoginedEvent;

		public CServer(string sName, int nPort)
		{
			m_oServerLoginedEvent = new ManualResetEvent(false);
			m_sName = sName;
			m_nPort = nPort;
			m_arHostEndPoints = new List<IPEndPoint>();
		}

		public CServer()
		{
			m_oServerLoginedEvent = new ManualResetEvent(false);
			m_arHostEndPoints = new List<IPEndPoint>();
		}

		/// <summary>
		/// Writes src in reverse order, each byte stored as its 256-complement XORed with the key
		/// byte at its output position modulo the key length, then one trailing zero byte; an empty
		/// src yields just that zero.
		/// </summary>
		public byte[] Encrypt(byte[] src)
		{
			byte[] keys = Program.m_oEncoding.GetBytes("ENCRYPTION_KEY_PLACEHOLDER");
			int i;
			int length = src.Length;
			byte[] result = new byte[length + 1];

			for (i = length - 1; i >= 0; i--)
			{
				int diff = length - i - 1;
				if (diff >= keys.Length)
					diff %= keys.Length;

				byte key = keys[diff];

				result[length - 1 - i] = (byte)((256 - src[i]) ^ key);
			}
			result[length] = 0;
			return result;
		}

		protected virtual bool Connect()
		{ 
			return false;
		}
		
		public virtual void Start()
		{ }

		public virtual void Stop()
		{ }
	}
}
