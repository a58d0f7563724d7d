/*
 * Converts objects to and from UTF-8 JSON text using DataContractJsonSerializer, where
 * dictionaries are written as plain JSON objects. The lease request and response types and the
 * signed license payload all go through it. A new serializer is built on every call, so no
 * serializer state is shared.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace App.Dialogs
{
    internal static class JsonHelper
    {
        private static readonly DataContractJsonSerializerSettings Settings =
            new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true };

        public static T Deserialize<T>(byte[] data) where T : class
        {
            // Malformed or mistyped JSON makes ReadObject throw, and callers catch that
            // themselves.
            using (MemoryStream stream = new MemoryStream(data))
                return (T)new DataContractJsonSerializer(typeof(T), Settings).ReadObject(stream);
        }

        public static T Deserialize<T>(string json) where T : class => Deserialize<T>(Encoding.UTF8.GetBytes(json));

        public static string Serialize<T>(T value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T), Settings).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
