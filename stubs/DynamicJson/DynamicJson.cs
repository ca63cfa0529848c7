// Stand-in for Codeplex.Data.DynamicJson (its NuGet package is not served): only Parse and
// member access, which is what FileUploader calls. The JSON is read by the framework's
// JsonReaderWriterFactory.
using System.Dynamic;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject
    {
        readonly XElement element;

        DynamicJson(XElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Members of the result are the JSON object's members: true/false as bool, strings as
        /// string, numbers as double, objects as DynamicJson.
        /// </summary>
        public static dynamic Parse(string json)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                return ToValue(XElement.Load(reader));
            }
        }

        static object ToValue(XElement element)
        {
            switch ((string)element.Attribute("type"))
            {
                case "boolean": return (bool)element;
                case "number": return (double)element;
                case "string": return (string)element;
                case "null": return null;
                default: return new DynamicJson(element);
            }
        }

        /// <summary>
        /// A missing member returns false, so the runtime binder throws.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var member = element.Element(binder.Name);
            result = member == null ? null : ToValue(member);
            return member != null;
        }
    }
}
