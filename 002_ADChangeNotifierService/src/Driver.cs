/*
 * Defines the configuration error type and two helpers that round-trip an XML file through
 * XMLEncryptor using a user and password. Encrypt loads the file into a DataSet and overwrites the
 * same path with the encrypted form, while Decrypt reads that encrypted file back as an
 * XmlDocument.
 */
using System;
using System.Data;
using CryptoXML;
using System.Xml;
using System.IO.Pipes;
using System.DirectoryServices.Protocols;
using System.DirectoryServices;
using System.Security;

namespace ADChangeNotifierService
{
	public class InvalidConfiguration : ApplicationException
	{
		public InvalidConfiguration()
		{}
		public InvalidConfiguration(string message) : base(message)
		{}

		public InvalidConfiguration(string message, Exception inner) : base(message, inner)
		{}
		
		protected InvalidConfiguration(System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{}
	}
	
	public class Driver
	{
		public static void Encrypt(string xmlFilePath, string user, string pass)
		{
			XMLEncryptor encryptor = new XMLEncryptor(user, pass);
			System.Data.DataSet ds = new System.Data.DataSet();
			ds.ReadXml(xmlFilePath);
			// Writes back to the path it read from, so the plain file is replaced by its encrypted
			// form.
			encryptor.WriteEncryptedXML(ds, xmlFilePath);			
		}
		
		public static XmlDocument Decrypt(string xmlFilePath, string user, string pass)
		{
			XMLEncryptor encryptor = new XMLEncryptor(user, pass);
			return encryptor.ReadEncryptedXML(xmlFilePath);
		}
		
	}
}
