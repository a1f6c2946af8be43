/*
 * Converts objects to and from XML text with DataContractSerializer. UTF-8 is used in both
 * directions, so text written by SerializeObjectToXml can be read back by DeSerializeXmlToObject
 * for the same type T.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace DalsaTra.ActiveDirectory.Utils
{
    public class Serializer
    {
        /// <summary>
        /// This method accepts an object and returns result 
        /// in serialized XML string
        /// </summary>
        /// <typeparam name="T">Type of the object</typeparam>
        /// <param name="obj">InstanceObject</param>
        /// <returns>Serialized XML string</returns>
        public static string SerializeObjectToXml<T>(T obj)
        {
            string result = string.Empty;

            MemoryStream memoryStream = null;
            DataContractSerializer serializer = null;

            // Every serialization failure is swallowed, so an empty string result means the object
            // could not be serialized.
            try
            {
                serializer = new DataContractSerializer(typeof(T));
                memoryStream = new MemoryStream();

                serializer.WriteObject(memoryStream, obj);

                // ToArray copies the whole buffer whatever the stream position, so no rewind is
                // needed before decoding.
                result = Encoding.UTF8.GetString(memoryStream.ToArray());
            }
            catch
            {
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                    memoryStream = null;
                }
                serializer = null;
            }

            return result;
        }

        /// <summary>
        /// This method accepts an serialized XML string and returns instance
        /// of the type passed
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <param name="serializedXml">Serialized XML string</param>
        /// <returns>Object instance</returns>
        public static T DeSerializeXmlToObject<T>(string serializedXml)
        {
            // Unlike serialization, errors here are not caught: malformed XML or XML for a
            // different type throws to the caller.
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));

            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(serializedXml));

            return ((T)serializer.ReadObject(ms));
        }

    }
}
