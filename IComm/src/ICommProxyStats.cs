/*
 * Declares how per-channel transfer statistics are queried and the Stats object that carries them.
 * Stats holds no logic: it is a set of 64-bit counters with public getters and setters, split into
 * a combined group, a transmit (Tx) group and a receive (Rx) group. Each group covers rates,
 * cumulative byte and file counts, base64 byte counts and figures for the file in transit. Every
 * value is whatever the implementer of GetStats stores, and unset fields read as zero.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;



using ElvaTor;
namespace IComm
{
	public interface ICommProxyStats
	{
		/// <summary>
		/// Takes the same Int32 channel id used for channels elsewhere; what happens for an unknown
		/// id depends on the implementer.
		/// </summary>
		Stats GetStats(Int32 channelId);

		public class Stats
		{
			/// <summary>
			/// All counters are long, so byte totals above Int32.MaxValue (2,147,483,647) still
			/// fit.
			/// </summary>
			private long m_BPS;
			private long m_AverageBPS;
			private long m_TxBPS;
			private long m_TxAverageBPS;
			private long m_TxNumBytes;
			private long m_TxNumFiles;
			private long m_TxNumBase64Bytes;
			/// <summary>
			/// The Tx side tracks a position within the current file, while the Rx side tracks
			/// bytes received.
			/// </summary>
			private long m_TxCurrentFilePos;
			private long m_TxCurrentFileSize;
			private long m_RxBPS;
			private long m_RxAverageBPS;
			private long m_RxNumBytes;
			private long m_RxNumFiles;
			private long m_RxNumBase64Bytes;
			private long m_RxCurrentFileSize;
			private long m_RxCurrentFileBytesReceived;

			public long BPS
			{
				get { return m_BPS; }
				set { m_BPS = value; }
			}
			public long AverageBPS
			{
				get { return m_AverageBPS; }
				set { m_AverageBPS = value; }
			}
			public long TxBPS
			{
				get { return m_TxBPS; }
				set { m_TxBPS = value; }
			}
			public long TxAverageBPS
			{
				get { return m_TxAverageBPS; }
				set { m_TxAverageBPS = value; }
			}
			public long TxNumBytes
			{
				get { return m_TxNumBytes; }
				set { m_TxNumBytes = value; }
			}
			public long TxNumFiles
			{
				get { return m_TxNumFiles; }
				set { m_TxNumFiles = value; }
			}
			public long TxNumBase64Bytes
			{
				get { return m_TxNumBase64Bytes; }
				set { m_TxNumBase64Bytes = value; }
			}
			public long TxCurrentFilePos
			{
				get { return m_TxCurrentFilePos; }
				set { m_TxCurrentFilePos = value; }
			}
			public long TxCurrentFileSize
			{
				get { return m_TxCurrentFileSize; }
				set { m_TxCurrentFileSize = value; }
			}
			public long RxBPS
			{
				get { return m_RxBPS; }
				set { m_RxBPS = value; }
			}
			public long RxAverageBPS
			{
				get { return m_RxAverageBPS; }
				set { m_RxAverageBPS = value; }
			}
			public long RxNumBytes
			{
				get { return m_RxNumBytes; }
				set { m_RxNumBytes = value; }
			}
			public long RxNumFiles
			{
				get { return m_RxNumFiles; }
				set { m_RxNumFiles = value; }
			}
			public long RxNumBase64Bytes
			{
				get { return m_RxNumBase64Bytes; }
				set { m_RxNumBase64Bytes = value; }
			}
			public long RxCurrentFileSize
			{
				get { return m_RxCurrentFileSize; }
				set { m_RxCurrentFileSize = value; }
			}
			public long RxCurrentFileBytesReceived
			{
				get { return m_RxCurrentFileBytesReceived; }
				set { m_RxCurrentFileBytesReceived = value; }
			}
		}
	}
}
