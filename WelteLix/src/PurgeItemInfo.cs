/*
 * Mutable holder that pairs a ushort item with file and byte counts. Both counts start at zero and
 * change only through their setters.
 */
namespace WelteLix
{
	public class PurgeItemInfo
	{
		private ushort _item;
		private long _fileCount;
		private long _byteCount;

		public PurgeItemInfo(ushort item)
		{
			_item = item;
		}

		public ushort Item
		{
			get
			{
				return _item;
			}
			set
			{
				_item = value;
			}
		}

		public long FileCount
		{
			get
			{
				return _fileCount;
			}
			set
			{
				_fileCount = value;
			}
		}

		public long ByteCount
		{
			get
			{
				return _byteCount;
			}
			set
			{
				_byteCount = value;
			}
		}
	}
}
