/*
 * Holds one entry keyed by ID, type and subtype, with an optional byte payload, an attribute word
 * and a last-written time. The lowest attribute bit marks the payload as encrypted. The clone
 * methods copy the record and pass the payload through SecurityUtils to get an encrypted or
 * decrypted copy with that bit set or cleared, leaving the source unchanged. CompareTo orders
 * records by ID, type, subtype, attributes and payload, so sorting routines can use it through
 * IComparable.
 */
using ElvaTor;
using System;
using System.Runtime.InteropServices;

namespace ZalvoRix
{
    [Serializable]
    public class RegistryRecord : IComparable
    {
        /// <summary>
        /// Bit 0 of Attributes. IsEncrypted and the clone methods test, set or clear only this bit
        /// and leave the other bits as they were.
        /// </summary>
        public static int RegistryAttributeEncrypted = 1;
        public static uint Wildcard = 0xEFFFFFFF;

        private uint m_ID;
        private uint m_SubType;
        private uint m_Type;
        private byte[] m_Data;
        private long m_LastRecordWriteTime;
        private uint m_Attributes;

        /// <summary>
        /// Copies the payload into a new buffer byte by byte, so the copy and the source never
        /// share it; a null payload stays null.
        /// </summary>
        public RegistryRecord(RegistryRecord srcRegistryRecord)
        {
            if (srcRegistryRecord.m_Data != null)
            {
                byte[] MyDataBuf = new byte [srcRegistryRecord.m_Data.Length];
                m_Data = MyDataBuf;
                
                int i;
                for (i = 0; i < MyDataBuf.Length; i++)
                {
                    MyDataBuf[i] = srcRegistryRecord.m_Data[i];
                }
            }
            else
            {
                m_Data = null;
            }
            
            m_ID = srcRegistryRecord.m_ID;
            m_Type = srcRegistryRecord.m_Type;
            m_SubType = srcRegistryRecord.m_SubType;
            m_LastRecordWriteTime = srcRegistryRecord.m_LastRecordWriteTime;
            m_Attributes = srcRegistryRecord.m_Attributes;
        }

        /// <summary>
        /// Stores the given data array itself, not a copy, so later changes made by the caller show
        /// up in this record.
        /// </summary>
        public RegistryRecord(uint id, uint type, uint subType, byte[] data)
        {
            m_ID = id;
            m_Type = type;
            m_SubType = subType;
            m_Data = data;
            m_LastRecordWriteTime = 0;
            m_Attributes = 0;
        }

        public RegistryRecord()
        {
            m_ID = 0;
            m_Type = 0;
            m_SubType = 0;
            m_Data = null;
            m_LastRecordWriteTime = 0;
            m_Attributes = 0;
        }

        public UInt32 ID
        {
            get { return(m_ID); }
            set { m_ID = value; }
        }

        public UInt32 Type
        {
            get { return(m_Type); }
            set { m_Type = value; }
        }

        public UInt32 SubType
        {
            get { return(m_SubType); }
            set { m_SubType = value; }
        }

        public UInt32 DataLength
        {
            // A null payload and an empty payload both report 0.
            get { var Ref = m_Data; return Ref == null ? (UInt32)0 : (UInt32)Ref.Length; }
        }

        public Byte[] Data
        {
            get { return(m_Data); }
            set { m_Data = value; }
        }

        public long LastRecordWriteTime
        {
            get { return(m_LastRecordWriteTime); }
            set { m_LastRecordWriteTime = value; }
        }

        public UInt32 Attributes
        {
            get { return(m_Attributes); }
            set { m_Attributes = value; }
        }

        /// <summary>
        /// Reads bit 0 only: attributes 3 give true and 2 give false. Setting true or false changes
        /// only that bit.
        /// </summary>
        public bool IsEncrypted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return((m_Attributes & RegistryAttributeEncrypted) == 1 ? true : false); }
            [param: MarshalAs(UnmanagedType.U1)]
            set { if (value == true) m_Attributes |= (UInt32)RegistryAttributeEncrypted; else m_Attributes &= ~(uint)RegistryAttributeEncrypted; }
        }

        /// <summary>
        /// The encrypted bit is set whatever its previous state, and the payload becomes what
        /// SecurityUtils.EncryptBytes returns for this record's data.
        /// </summary>
        public RegistryRecord CloneEncrypted(ZalmeliaSecrets secrets)
        {
            RegistryRecord NewRecord = new RegistryRecord(this);

            NewRecord.m_Attributes |= (UInt32)RegistryAttributeEncrypted;

            var MyData = m_Data;
            NewRecord.m_Data = SecurityUtils.EncryptBytes(MyData, secrets);

            return (NewRecord);
        }

        /// <summary>
        /// Mirror of CloneEncrypted: it clears bit 0 and replaces the payload with the output of
        /// SecurityUtils.DecryptBytes; the source keeps its data and attributes.
        /// </summary>
        public RegistryRecord CloneDecrypted(ZalmeliaSecrets secrets)
        {
            RegistryRecord NewRecord = new RegistryRecord(this);

            NewRecord.m_Attributes &= ~(uint)RegistryAttributeEncrypted;

            var MyData = m_Data;
            NewRecord.m_Data = SecurityUtils.DecryptBytes(MyData, secrets);

            return (NewRecord);
        }

        /// <summary>
        /// Orders by ID, then type, subtype, attributes and finally payload; LastRecordWriteTime
        /// plays no part. obj must be a RegistryRecord, or the cast throws InvalidCastException. A
        /// null obj passes the cast and then throws on the first field read.
        /// </summary>
        public virtual int CompareTo(Object obj)
        {
            RegistryRecord record2 = (RegistryRecord)obj;

            if (m_ID > record2.m_ID)
            {
                return(1);
            }
            else if (m_ID < record2.m_ID)
            {
                return(-1);
            }
 
            if (m_Type > record2.m_Type)
            {
                return(1);
            }
            else if (m_Type < record2.m_Type)
            {
                return(-1);
            }
    
            if (m_SubType > record2.m_SubType)
            {
                return(1);
            }
            else if (m_SubType < record2.m_SubType)
            {
                return(-1);
            }

            if (m_Attributes > record2.m_Attributes)
            {
                return (1);
            }
            else if (m_Attributes < record2.m_Attributes)
            {
                return (-1);
            }

            var data2 = record2.m_Data;
            var data1 = m_Data;

            // A null payload sorts before any non-null one, including an empty array. The shorter
            // of two payloads sorts first regardless of content, so {9} comes before {1, 1}. Equal
            // lengths are decided by the first differing byte compared as unsigned values, so {1,
            // 2} comes before {1, 3}.
            if (data1 != null)
            {
                if (data2 == null)
                {
                    return (1);
                }

                var len2 = data2.Length;
                var len1 = data1.Length;

                if (len1 > len2)
                {
                    return (1);
                }
                else if (len1 < len2)
                {
                    return (-1);
                }

                for (var i = 0; i < len1; i++)
                {
                    if (data1[i] != data2[i])
                    {
                        return (data1[i] > data2[i] ? 1 : -1);
                    }
                }
            }
            else if (record2.m_Data != null)
            {
                return(-1);
            }

            return(0);
        }
    }
}
