/*
 * Defines the pong payload that peers exchange: the active channel ids and their session ids,
 * paired by index.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;



public class ProxyMsgs
{
    /// <summary>
    /// Marked serializable so the pong code can write it with BinaryFormatter.
    /// </summary>
    [Serializable()]
    public class PongMsg
    {
        public static byte CurrentVersion = 1;

        private Byte m_StructureVersion;
		private Byte[] m_ActiveChannels;
		private UInt16[] m_ActiveChannelSessionIds;


		/// <summary>
		/// ToArray copies both lists, so later changes to them do not alter the message; a null
		/// list throws here.
		/// </summary>
		public PongMsg(List<byte> activeChannels, List<UInt16> activeChannelSessionIds)
		{
			m_ActiveChannels = activeChannels.ToArray();
			m_ActiveChannelSessionIds = activeChannelSessionIds.ToArray();
		}

		public Byte StructureVersion
        {
            get { return m_StructureVersion; }
            set { m_StructureVersion = value; }
		}
		public Byte[] ActiveChannels
		{
			get { return m_ActiveChannels; }
			set { m_ActiveChannels = value; }
		}
		public UInt16[] ActiveChannelSessionIds
		{
			get { return m_ActiveChannelSessionIds; }
			set { m_ActiveChannelSessionIds = value; }
		}
	}
}
