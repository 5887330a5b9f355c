/*
 * Deserializes JSON into a registered type while checking it against a schema generated from that
 * type. The static constructor builds the schemas once; only StudyQueryResponse is registered, so
 * any other T throws before anything is read. Validation messages are collected during
 * deserialization and thrown together in one exception, so an invalid payload never returns an
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Schema.Generation;
using System.IO;

namespace EFR_Lib
{
    public static class JsonSchemaValidator
    {
        static Dictionary<Type, JSchema> _supportedTypes;
        static JsonSchemaValidator()
        {
            var schemaGenerator = new JSchemaGenerator();
            _supportedTypes = new Dictionary<Type, JSchema> { { typeof(StudyQueryResponse), schemaGenerator.Generate(typeof(StudyQueryResponse)) } };
        }

        public static T DeserializeAndValidate<T>(string json)
        {
            Type type = typeof(T);
            if (!_supportedTypes.ContainsKey(type))
            {
                throw new Exception("JsonSchemaValidator: Type not spported.");
            }

            T response = default(T);
            // The cached schema is turned into text and parsed again on every call, giving each
            // validating reader its own JSchema instance.
            var schemaJson = _supportedTypes[type].ToString();
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                using (JSchemaValidatingReader validatingReader = new JSchemaValidatingReader(reader) { Schema = JSchema.Parse(schemaJson) })
                {
                    List<string> messages = new List<string>();
                    validatingReader.ValidationEventHandler += (o, a) => messages.Add(a.Message);

                    JsonSerializer serializer = new JsonSerializer();
                    response = serializer.Deserialize<T>(validatingReader);
                    if (messages != null && messages.Any())
                    {
                        throw new Exception(string.Format("JsonSchemaValidator: Invalid Json Response: {0}.", string.Join(",", messages)));
                    }
                }
            }
            return response;
        }
    }
}
