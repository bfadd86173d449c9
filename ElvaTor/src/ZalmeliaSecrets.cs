/*
 * Holds a symmetric key, an initial vector and a password string, and moves them between three
 * forms. The first is a binary blob: GetData serializes a copy, protects it for the current user
 * and prefixes an MD5 checksum, and the byte[] constructor checks and reverses this. The second is
 * an XML key file: Save writes hex key and IV, optionally XOR-masked by bytes derived from a
 * password, and Load, also reached through the filename constructor, unmasks them and checks a
 * checksum of the mask. The third is an in-memory instance built from random bytes or from caller
 * arrays. Save and Load both derive the mask through Default's key, so the two sides only agree
 * while Default stays unchanged.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Xml;

namespace ElvaTor
{
	[ Serializable()]
	public class ZalmeliaSecrets : IComparable
	{
		private byte[]	    m_Key;
		private byte[]	    m_InitialVector;
		private string	  m_Password;
		private bool        m_Initialised;

		/// <summary>
		/// Limits BinaryFormatter to this one type, so secrets data naming any other type fails
		/// with SerializationException instead of being instantiated.
		/// </summary>
		private sealed class SecretsBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName,string typeName)
			{
				if(typeName==typeof(ZalmeliaSecrets).FullName)
					return(typeof(ZalmeliaSecrets));
				throw(new SerializationException("Unexpected type in secrets data"));
			}
		}

		/// <summary>
		/// Load either fills the key and IV or throws; m_Initialised is set only after it returns
		/// true.
		/// </summary>
		public ZalmeliaSecrets(string filename,string password)
		{
			if(filename==null)
				throw(new ArgumentNullException("filename"));
			if(!Load(filename,password))
				throw(new ZalmeliaException("Failed to load file"));
			m_Initialised=true;
		}

		/// <summary>
		/// Builds the fixed instance whose key Save and Load pass to SHA1HashFromString when
		/// deriving the password mask; changing these bytes makes existing password-masked key
		/// files fail Load's checksum test.
		/// </summary>
		static public ZalmeliaSecrets Default()
		{
			byte[]	key=new byte[32];
			byte[]	initialVector=new byte[16];

			key[0]=0;
			key[1]=0;
			key[2]=0;
			key[3]=0;
			key[4]=0;
			key[5]=0;
			key[6]=0;
			key[7]=0;
			key[8]=0;
			key[9]=0;
			key[10]=0;
			key[11]=0;
			key[12]=0;
			key[13]=0;
			key[14]=0;
			key[15]=0;
			key[16]=0;
			key[17]=0;
			key[18]=0;
			key[19]=0;
			key[20]=0;
			key[21]=0;
			key[22]=0;
			key[23]=0;
			key[24]=0;
			key[25]=0;
			key[26]=0;
			key[27]=0;
			key[28]=0;
			key[29]=0;
			key[30]=0;
			key[31]=0;

			initialVector[0]=0;
			initialVector[1]=0;
			initialVector[2]=0;
			initialVector[3]=0;
			initialVector[4]=0;
			initialVector[5]=0;
			initialVector[6]=0;
			initialVector[7]=0;
			initialVector[8]=0;
			initialVector[9]=0;
			initialVector[10]=0;
			initialVector[11]=0;
			initialVector[12]=0;
			initialVector[13]=0;
			initialVector[14]=0;
			initialVector[15]=0;

			return(new ZalmeliaSecrets("Zalmelia",key,initialVector));
		}

		/// <summary>
		/// Sizes are fixed at 32 and 16 bytes, and both arrays are filled from
		/// RandomNumberGenerator; the password is set to an empty string.
		/// </summary>
		public ZalmeliaSecrets(int seed,int keySize,int ivSize)
		{
			if(keySize!=32)
				throw(new ArgumentException("KeySize must be 32 bytes (256 bits)"));
			if(ivSize!=16)
				throw(new ArgumentException("IV must be 16 bytes (128 bits)"));

			m_Password="";
			m_Key=new byte[32];
			m_InitialVector=new byte[16];
			using(RandomNumberGenerator rng=RandomNumberGenerator.Create())
			{
				rng.GetBytes(m_Key);
				rng.GetBytes(m_InitialVector);
			}
			m_Initialised=true;
		}

		/// <summary>
		/// Expects the layout GetData produces: 16 bytes of MD5 over the rest, then ProtectedData
		/// output under CurrentUser scope.
		/// </summary>
		public ZalmeliaSecrets(byte[] fileData)
		{
			byte[]	           data;
			byte[]	           checksum;
			int		           i,dataLength;
			ZalmeliaSecrets	     thisData;
			BinaryFormatter	   serializer;
			MD5CryptoServiceProvider md5;
			MemoryStream	     memStream;

			if(fileData==null)
				throw(new ArgumentNullException("fileData"));
			if(fileData.Length<20)
				throw(new ArgumentException("fileData too small"));

			/*
				First 16-bytes is the checksum
			*/
			md5=new MD5CryptoServiceProvider();
			// The hash covers everything after the first 16 bytes and is compared byte by byte
			// against those 16, so truncated or altered data is rejected before Unprotect runs.
			checksum=md5.ComputeHash(fileData,16,fileData.Length-16);
			for(i=0,dataLength=checksum.Length;i<dataLength;i++)
				if(checksum[i]!=fileData[i])
					throw(new ArgumentException("fileData points to invalid data"));

			// Grab the rest of the data (binary serialized form)
			dataLength=fileData.Length-checksum.Length;
			data=new Byte [dataLength];
			Array.Copy(fileData,checksum.Length,data,0,dataLength);

			// Unprotect succeeds only for the Windows user who protected the data, so a blob
			// copied from another account fails here.
			data=DecryptInMemoryData(data,DataProtectionScope.CurrentUser);

			memStream=new MemoryStream(data);
			serializer=new BinaryFormatter();
			serializer.Binder=new SecretsBinder();
			// The deserialized object is only a carrier; its fields are copied into this instance.
			thisData=(ZalmeliaSecrets)serializer.Deserialize(memStream);
		
			m_Password=thisData.m_Password;
			m_InitialVector=thisData.m_InitialVector;
			m_Key=thisData.m_Key;
			m_Initialised=true;
		}

		/// <summary>
		/// Stores the caller's arrays themselves, not copies, so later changes by the caller show
		/// through Key and InitialVector. Keys of 16 or 32 bytes and IVs of 16 or 32 bytes are
		/// accepted.
		/// </summary>
		public ZalmeliaSecrets(string password,byte[] key,byte[] initialVector)
		{
			m_Password=password;
			m_Key=key;
			m_InitialVector=initialVector;
			m_Initialised=true;
			if(password==null)
				throw(new ArgumentNullException("password"));
			if(key==null)
				throw(new ArgumentNullException("key"));
			if(initialVector==null)
				throw(new ArgumentNullException("initialVector"));
			switch(key.Length)
			{
			case 16:
			case 32:
				switch(initialVector.Length)
				{
				case 16:
				case 32:
					return;
				default:
					throw(new ArgumentException("IV length"));
				}
			default:
				throw(new ArgumentException("key length"));
			}
		}

		public byte[] GetData()
		{
			int			       i;
			byte[]	           data;
			byte[]	           data2;
			byte[]	           checksum;
			int		           j,dataLength;
			ZalmeliaSecrets	     thisData;
			BinaryFormatter	   serializer;
			MD5CryptoServiceProvider md5;
			MemoryStream	     memStream;

			// Serializes a fresh instance built from the current fields.
			thisData=new ZalmeliaSecrets(m_Password,m_Key,m_InitialVector);

			memStream=new MemoryStream();
			serializer=new BinaryFormatter();
			serializer.Serialize(memStream,thisData);

			data2=memStream.GetBuffer();
			if(data2==null)
				throw(new ArgumentNullException("buffer"));
			if(data2.Length<=0)
				throw(new ArgumentException("buffer cannot be 0 bytes in length"));
			// Protection uses CurrentUser scope, matching the byte[] constructor, which is the
			// only reader of this format.
			data=ProtectedData.Protect(data2,null,DataProtectionScope.CurrentUser);
			
			md5=new MD5CryptoServiceProvider();
			// The MD5 covers only the protected bytes, which the byte[] constructor rehashes from
			// offset 16.
			checksum=md5.ComputeHash(data);
			dataLength=data.Length+16;

			data2=new Byte [dataLength];

			// Save the checksum at the front of the file
			for(j=0,i=0;i<16;i++,j++)
				data2[j]=checksum[i];

			// Save rest of data
			for(i=0;i<data.Length;i++,j++)
				data2[j]=data[i];

			return(data2);
		}

		/// <summary>
		/// Rejects null and empty buffers before calling ProtectedData.Protect, so an empty input
		/// surfaces as ArgumentException.
		/// </summary>
		static public byte[] EncryptInMemoryData(byte [] buffer,DataProtectionScope scope)
		{
			if(buffer==null)
				throw(new ArgumentNullException("buffer"));

			if(buffer.Length<=0)
				throw(new ArgumentException("buffer cannot be 0 bytes in length"));
			return(ProtectedData.Protect(buffer,null,scope));
		}

		static public byte[] DecryptInMemoryData(byte [] buffer,DataProtectionScope scope)
		{
			if(buffer==null)
				throw(new ArgumentNullException("buffer"));
			if(buffer.Length<=0)
				throw(new ArgumentException("buffer"));
			return(ProtectedData.Unprotect(buffer,null,scope));
		}
			
		/// <summary>
		/// Passwords are ordered with String.Compare, and null sorts before non-null. Keys and IVs
		/// only count as equal or not: any length or byte difference returns -1. The cast throws
		/// InvalidCastException for objects of other types.
		/// </summary>
		public virtual int CompareTo(object obj)
		{
			int	    i;
			ZalmeliaSecrets	secrets;

			if(obj==null)
				throw(new System.ArgumentNullException("obj"));
			secrets=(ZalmeliaSecrets)obj;
			if(m_Password==null)
			{
				if(secrets.m_Password!=null)
					return(-1);
			}
			else
			{
				if(secrets.m_Password==null)
					return(1);

				string	pass=secrets.m_Password;
				int	res=String.Compare(m_Password,pass);
				if(res!=0)
					return(res);
			}
			if(m_Key==null)
			{
				if(secrets.m_Key!=null)
					return(-1);
			}
			else
			{
				if(secrets.m_Key==null)
					return(1);
				if(m_Key.Length!=secrets.m_Key.Length)
					return(-1);
				for(i=0;i<m_Key.Length;i++)
					if(m_Key[i]!=secrets.m_Key[i])
						return(-1);
			}
			if(m_InitialVector==null)
			{
				if(secrets.m_InitialVector!=null)
					return(-1);
			}
			else
			{
				if(secrets.m_InitialVector==null)
					return(1);
				if(m_InitialVector.Length!=secrets.m_InitialVector.Length)
					return(-1);
				for(i=0;i<m_InitialVector.Length;i++)
					if(m_InitialVector[i]!=secrets.m_InitialVector[i])
						return(-1);
			}
			return(0);
		}

		/// <summary>
		/// Passes the instance key to SecurityUtils.SHA1HashFromString together with the caller's
		/// text and size.
		/// </summary>
		public byte[] GetHash(string dataToHash,int hashSizeInBytes)
		{
			return(SecurityUtils.SHA1HashFromString(dataToHash,m_Key,hashSizeInBytes));
		}

		public bool Save(string filename,string password)
		{
			FileStream	    fs=null;
			StreamWriter	  sw=null;
			byte[]		      expBitsKey=null;
			int		          i,j;
			byte[]		      key;
			byte[]		      initialVector;
			uint 		        expBitsCheckSum=0;
			string		      ekey,eiv;
			// The mask comes from Default's key and not this instance's key, so Load can rebuild
			// the mask from the password alone.
			ZalmeliaSecrets	  secrets=Default();
			bool		        passwordSet=password!=null;

			try
			{
				fs=new FileStream(filename,FileMode.Create,FileAccess.Write);
				sw=new StreamWriter(fs);
				ekey=eiv="";
				expBitsCheckSum=0;
				if(password!=null)
				{
					// The requested length is 32, which covers both a 32-byte key and a 16-byte
					// IV, since both loops index the same mask from zero.
					expBitsKey=SecurityUtils.SHA1HashFromString(password,secrets.m_Key,secrets.m_Key.Length);
					// The mask's byte sum is stored as Checksum so Load can detect a wrong
					// password; with no password the sum stays 0.
					for(i=0;i<expBitsKey.Length;i++)
						expBitsCheckSum+=expBitsKey[i];
				}
				if(m_Key!=null)
				{
					key=new byte[m_Key.Length];
					for(i=0;i<m_Key.Length;i++)
					{
						key[i]=m_Key[i];
						if(password!=null)
							key[i]^=expBitsKey[i];
					}
					ekey=SecurityUtils.ByteArrayToHexString(key);
				}
				if(m_InitialVector!=null)
				{
					initialVector=new byte[m_InitialVector.Length];
					for(j=0;j<m_InitialVector.Length;j++)
					{
						initialVector[j]=m_InitialVector[j];
						if(password!=null)
							initialVector[j]^=expBitsKey[j];
					}
					eiv=SecurityUtils.ByteArrayToHexString(initialVector);
				}
				sw.WriteLine("<ZalmeliaKey>");
				// Encrypted records whether a password was given, which tells Load whether to
				// unmask.
				sw.WriteLine("<Encrypted>"+passwordSet+"</Encrypted>");
				sw.WriteLine("<Checksum>"+expBitsCheckSum+"</Checksum>");
				sw.WriteLine("<Key>"+ekey+"</Key>");
				sw.WriteLine("<IV>"+eiv+"</IV>");
				sw.WriteLine("</ZalmeliaKey>");
			}
			finally
			{
				if(sw!=null)
					sw.Close();
				if(fs!=null)
					fs.Close();
			}

			return(true);
		}
		/// <summary>
		/// Reads the four elements in any order and stops once all are seen; a missing element, or
		/// a key or IV whose length is not a multiple of 16, throws ZalmeliaException.
		/// </summary>
		public bool Load(string filename,string password)
		{
			XmlTextReader	      xml=null;
			FileStream	        fs=null;
			byte[]		          expBitsKey=null;
			bool		            keyNodeFound=false;
			bool		            ivNodeFound=false;
			uint		            expBitsCheckSum=0;
			bool		            passwordSet=false;
			bool		            checkSumNodeFound=false;
			bool		            encryptedNodeFound=false;
			byte[]		          ekey=null;
			byte[]		          eiv=null;
			int			            i;
			uint		            rawBitsCheckSum=0;
			ZalmeliaSecrets	      secrets=Default();

			try
			{
				fs=new FileStream(filename,FileMode.Open,FileAccess.Read);
				xml=new XmlTextReader(fs);
				xml.DtdProcessing=DtdProcessing.Prohibit;
				while(xml.Read() && (!checkSumNodeFound || !keyNodeFound || !ivNodeFound || !encryptedNodeFound))
				{
					if(xml.NodeType==XmlNodeType.Element)
					{
						if(String.Compare(xml.LocalName,"Checksum")==0)
						{
							expBitsCheckSum=UInt32.Parse(xml.ReadString());
							checkSumNodeFound=true;
						}
						if(String.Compare(xml.LocalName,"Encrypted")==0)
						{
							passwordSet=Boolean.Parse(xml.ReadString());
							encryptedNodeFound=true;
						}
						if(String.Compare(xml.LocalName,"Key")==0)
						{
							ekey=SecurityUtils.HexStringToByteArray(xml.ReadString());
							keyNodeFound=true;
						}
						if(String.Compare(xml.LocalName,"IV")==0)
						{
							eiv=SecurityUtils.HexStringToByteArray(xml.ReadString());
							ivNodeFound=true;
						}
					}
				}
				if(encryptedNodeFound && keyNodeFound && ivNodeFound && checkSumNodeFound)
				{
					if(ekey!=null && ekey.Length%16==0)
					{
						if(eiv!=null && eiv.Length%16==0)
						{
							if(passwordSet)
							{
								// The mask is derived exactly as in Save, and the XOR is undone in
								// place on the decoded arrays.
								expBitsKey=SecurityUtils.SHA1HashFromString(password,secrets.m_Key,secrets.m_Key.Length);
								for(i=0;i<expBitsKey.Length;i++)
									rawBitsCheckSum+=expBitsKey[i];
								for(i=0;i<ekey.Length;i++)
									ekey[i]=(byte)(ekey[i]^expBitsKey[i]);
								for(i=0;i<eiv.Length;i++)
									eiv[i]=(byte)(eiv[i]^expBitsKey[i]);
							}
							// For a file written without a password, Checksum is 0 and
							// rawBitsCheckSum stays 0, so the file loads whatever password is
							// passed.
							if(rawBitsCheckSum!=expBitsCheckSum)
								throw(new ZalmeliaException("Unexpected checksum - probable password mismatch: "+rawBitsCheckSum+" "+expBitsCheckSum));
							m_Key=ekey;
							m_InitialVector=eiv;
							// The password used to unmask is not kept; only an empty string is
							// stored.
							m_Password="";
							return(true);
						}
						else
							throw(new ZalmeliaException("Unexpected IV size"));
					}
					else
						throw(new ZalmeliaException("Unexpected key size"));
				}
				else
					throw(new ZalmeliaException("Missing fields in key file"));
			}
			finally
			{
				if(xml!=null)
					xml.Close();
				if(fs!=null)
					fs.Close();
			}
		}

		public byte[] Key
		{
			get
			{
				return(m_Key);
			}
		}

		public byte[] InitialVector
		{
			get
			{
				return(m_InitialVector);
			}
		}

		public string Password
		{
			get
			{
				return(m_Password);
			}
		}

		/// <summary>
		/// Folds the key into 32 bits: each step rotates the running value left by 8 bits and XORs
		/// in the next byte. For key bytes {1,2} the value goes 0, then 1, then 2 XOR 256 = 258. A
		/// null key yields 0.
		/// </summary>
		public uint CompressedKeyInt
		{
			get
			{
				int		    i;
				uint		  res;
				byte[]		secret=m_Key;

				if(secret==null)
					return(0);
				res=0;
				for(i=0;i<secret.Length;i++)
					res=(uint)(secret[i]^((res<<8)+(res>>24)));
				return(res);
			}
		}

		/// <summary>
		/// Reinterprets the same 32-bit fold as a signed int.
		/// </summary>
		public int CompressedKeyUInt
		{
			get
			{
				return((int)CompressedKeyInt);
			}
		}
	}
}
