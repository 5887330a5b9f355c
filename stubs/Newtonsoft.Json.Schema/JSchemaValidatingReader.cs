// Stand-in for the outside JSON schema library Newtonsoft.Json.Schema: JSchemaValidatingReader is a
// JsonReader that checks the JSON it reads against a schema (through NJsonSchema's validator) and
// reports each violation to ValidationEventHandler.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJsonSchema.Validation;

namespace Newtonsoft.Json.Schema
{
    public delegate void SchemaValidationEventHandler(object sender, SchemaValidationEventArgs e);

    public class SchemaValidationEventArgs : EventArgs
    {
        internal SchemaValidationEventArgs(string path, string message)
        {
            Path = path;
            Message = message;
        }

        // Where in the JSON the violation is, e.g. "studies[0].imageCount".
        public string Path { get; }

        public string Message { get; }
    }

    public class JSchemaValidatingReader : JsonReader
    {
        private readonly JsonReader _reader;
        private JTokenReader _tokens;
        private readonly List<SchemaValidationEventArgs> _found = new List<SchemaValidationEventArgs>();

        public JSchemaValidatingReader(JsonReader reader)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        }

        public JSchema Schema { get; set; }

        public event SchemaValidationEventHandler ValidationEventHandler;

        // The first Read takes in the whole JSON value and validates it, raising the event once
        // per violation; the value is then read out token by token. Strings are kept as written
        // (dates are not parsed here), so a string property gets exactly the text of the JSON.
        public override bool Read()
        {
            if (_tokens == null)
            {
                _reader.DateParseHandling = DateParseHandling.None;
                if (_reader.TokenType == JsonToken.None && !_reader.Read())
                {
                    return false;
                }
                JToken value = JToken.ReadFrom(_reader);
                Validate(value);
                _tokens = new JTokenReader(value);
            }

            if (!_tokens.Read())
            {
                SetToken(JsonToken.None);
                return false;
            }
            SetToken(_tokens.TokenType, _tokens.Value);
            return true;
        }

        public override void Close()
        {
            base.Close();
            if (CloseInput)
            {
                _reader.Close();
            }
        }

        private void Validate(JToken value)
        {
            if (Schema == null)
            {
                throw new InvalidOperationException("No schema is set on the validating reader.");
            }
            foreach (ValidationError error in Schema.Inner.Validate(value))
            {
                Report(error);
            }
            // The same violation can be found along two routes (a reference and its target).
            foreach (SchemaValidationEventArgs args in _found.GroupBy(a => a.Message).Select(g => g.First()))
            {
                ValidationEventHandler?.Invoke(this, args);
            }
        }

        // A message names the violation and where it is, e.g. "Invalid type. Expected Integer but
        // got String. Path 'studies[0].imageCount', line 1, position 40".
        private void Report(ValidationError error)
        {
            if (error is MultiTypeValidationError multi)
            {
                // The value fits none of the allowed types. If its own type is one of them, what
                // is wrong is inside it: report the errors found under that type.
                JsonObjectType actual = TypeOf(error.Token);
                foreach (var branch in multi.Errors)
                {
                    if ((branch.Key & actual) != 0 || (actual == JsonObjectType.Integer && (branch.Key & JsonObjectType.Number) != 0))
                    {
                        foreach (ValidationError inner in branch.Value)
                        {
                            Report(inner);
                        }
                        return;
                    }
                }
                Raise(error, string.Format("Invalid type. Expected {0} but got {1}",
                    string.Join(", ", multi.Errors.Keys), actual));
                return;
            }
            if (error is ChildSchemaValidationError child && child.Errors.Count > 0)
            {
                foreach (ValidationError inner in child.Errors.Values.SelectMany(list => list))
                {
                    Report(inner);
                }
                return;
            }
            if (IsTypeMismatch(error))
            {
                Raise(error, string.Format("Invalid type. Expected {0} but got {1}",
                    error.Kind.ToString().Replace("Expected", string.Empty), TypeOf(error.Token)));
                return;
            }
            Raise(error, error.Kind.ToString());
        }

        private static JsonObjectType TypeOf(JToken token)
        {
            switch (token == null ? JTokenType.Null : token.Type)
            {
                case JTokenType.Object: return JsonObjectType.Object;
                case JTokenType.Array: return JsonObjectType.Array;
                case JTokenType.Integer: return JsonObjectType.Integer;
                case JTokenType.Float: return JsonObjectType.Number;
                case JTokenType.Boolean: return JsonObjectType.Boolean;
                case JTokenType.Null: return JsonObjectType.Null;
                default: return JsonObjectType.String;
            }
        }

        private static bool IsTypeMismatch(ValidationError error)
        {
            switch (error.Kind)
            {
                case ValidationErrorKind.StringExpected:
                case ValidationErrorKind.NumberExpected:
                case ValidationErrorKind.IntegerExpected:
                case ValidationErrorKind.BooleanExpected:
                case ValidationErrorKind.ObjectExpected:
                case ValidationErrorKind.ArrayExpected:
                case ValidationErrorKind.NullExpected:
                    return true;
                default:
                    return false;
            }
        }

        private void Raise(ValidationError error, string text)
        {
            string path = (error.Path ?? string.Empty).TrimStart('#', '/');
            string message = string.Format("{0}. Path '{1}'", text, path);
            if (error.HasLineInfo)
            {
                message += string.Format(", line {0}, position {1}", error.LineNumber, error.LinePosition);
            }
            _found.Add(new SchemaValidationEventArgs(path, message));
        }
    }
}
