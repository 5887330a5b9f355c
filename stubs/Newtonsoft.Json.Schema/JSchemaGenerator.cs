// Stand-in for the outside JSON schema library Newtonsoft.Json.Schema: JSchemaGenerator makes the
// schema of a .NET type from its Json.NET contract, handed on to NJsonSchema's generator.
using System;
using System.Linq;
using NJsonSchema;
using NJsonSchema.Generation;
using NJsonSchema.NewtonsoftJson.Generation;

namespace Newtonsoft.Json.Schema.Generation
{
    public class JSchemaGenerator
    {
        // As with Json.NET's own generator: every property is required, reference-typed ones may
        // be null, value-typed ones may not, and further properties are allowed.
        public JSchema Generate(Type type)
        {
            var settings = new NewtonsoftJsonSchemaGeneratorSettings
            {
                DefaultReferenceTypeNullHandling = ReferenceTypeNullHandling.Null,
                SchemaType = SchemaType.JsonSchema,
                AlwaysAllowAdditionalObjectProperties = true,
                UseXmlDocumentation = false,
            };
            var schema = NJsonSchema.JsonSchema.FromType(type, settings);
            foreach (var objectSchema in new[] { schema }.Concat(schema.Definitions.Values))
                foreach (var property in objectSchema.Properties.Values)
                    property.IsRequired = true;
            return new JSchema(schema);
        }
    }
}
