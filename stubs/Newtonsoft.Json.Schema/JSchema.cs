// Stand-in for the outside JSON schema library Newtonsoft.Json.Schema: JSchema holds a JSON schema
// as an NJsonSchema schema.
using System.Threading.Tasks;
using NJsonSchemaType = NJsonSchema.JsonSchema;

namespace Newtonsoft.Json.Schema
{
    public class JSchema
    {
        internal JSchema(NJsonSchemaType schema)
        {
            Inner = schema;
        }

        internal NJsonSchemaType Inner { get; }

        // Reads a schema from its JSON text; references inside the text are resolved. Run on the
        // thread pool so that waiting here cannot deadlock under a request's synchronization
        // context.
        public static JSchema Parse(string json)
        {
            return new JSchema(Task.Run(() => NJsonSchemaType.FromJsonAsync(json)).GetAwaiter().GetResult());
        }

        // The schema as JSON text.
        public override string ToString()
        {
            return Inner.ToJson();
        }
    }
}
