/*
 * Extension methods that turn an object into an XML string with XmlSerializer and parse it back.
 */
using System.IO;
using System.Xml.Serialization;

namespace VelreTix.Helpers
{
    public static class Serialization
    {
        public static string Serialize<T>(this T toSerialize)
        {
            // Uses the runtime type rather than T, so a derived object keeps its own members. A
            // null argument throws here.
            XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
            StringWriter textWriter = new StringWriter();

            xmlSerializer.Serialize(textWriter, toSerialize);
            return textWriter.ToString();
        }

        public static T Deserialize<T>(this string objectData)
        {
            // Uses typeof(T), so the XML root element must be the one T expects.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            object result;

            using (TextReader reader = new StringReader(objectData))
            {
                result = xmlSerializer.Deserialize(reader);
            }

            return (T)result;
        }
    }
}
