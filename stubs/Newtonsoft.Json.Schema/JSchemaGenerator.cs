// Stand-in for the outside JSON schema library Newtonsoft.Json.Schema: JSchemaGenerator makes the
// schema of a .NET type from its Json.NET contract, handed on to NJsonSchema's generator.
using System;
using NJsonSchema;
using NJsonSchema.Generation;
using NJsonSchema.NewtonsoftJson.Generation;

namespace Newtonsoft.Json.Schema.Generation
{
    public class JSchemaGenerator
    {
        // As with Json.NET's own generator: reference-typed properties may be null, value-typed
        // ones may not, no property is required and further properties are allowed.
        public JSchema Generate(Type type)
        {
            var settings = new NewtonsoftJsonSchemaGeneratorSettings
            {
                DefaultReferenceTypeNullHandling = ReferenceTypeNullHandling.Null,
                SchemaType = SchemaType.JsonSchema,
                AlwaysAllowAdditionalObjectProperties = true,
                UseXmlDocumentation = false,
            };
            return new JSchema(NJsonSchema.JsonSchema.FromType(type, settings));
        }
    }
}
