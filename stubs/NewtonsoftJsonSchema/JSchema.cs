// Stand-in for Newtonsoft.Json.Schema's JSchema/JSchemaType (AGPL, not used here). Only the members
// the callers use: parse a JSON schema text, walk its type/properties/items, build one and write it
// out. Parsing and writing are done by NJsonSchema (MIT).
using System;
using System.Collections.Generic;
using NJsonSchema;
using NJJsonSchema = NJsonSchema.JsonSchema;

namespace Newtonsoft.Json.Schema
{
    [Flags]
    public enum JSchemaType
    {
        None = 0,
        String = 1,
        Number = 2,
        Integer = 4,
        Boolean = 8,
        Object = 16,
        Array = 32,
        Null = 64
    }

    public class JSchema
    {
        public JSchemaType? Type { get; set; }

        public IDictionary<string, JSchema> Properties { get; private set; }

        public IList<JSchema> Items { get; private set; }

        public long? MaximumItems { get; set; }

        public JSchema()
        {
            Properties = new Dictionary<string, JSchema>();
            Items = new List<JSchema>();
        }

        public static JSchema Parse(string json)
        {
            NJJsonSchema schema = NJJsonSchema.FromJsonAsync(json).GetAwaiter().GetResult();
            return FromJsonSchema(schema);
        }

        /// <summary>
        /// Writes the schema (as ToString gives it) to a Json.NET writer.
        /// </summary>
        public void WriteTo(Newtonsoft.Json.JsonWriter writer)
        {
            Newtonsoft.Json.Linq.JToken.Parse(ToString()).WriteTo(writer);
        }

        public override string ToString()
        {
            NJJsonSchema schema = new NJJsonSchema();
            Fill(schema, this);
            return schema.ToJson();
        }

        private static readonly JsonObjectType[] njTypes =
        {
            JsonObjectType.String, JsonObjectType.Number, JsonObjectType.Integer, JsonObjectType.Boolean,
            JsonObjectType.Object, JsonObjectType.Array, JsonObjectType.Null
        };

        private static readonly JSchemaType[] jTypes =
        {
            JSchemaType.String, JSchemaType.Number, JSchemaType.Integer, JSchemaType.Boolean,
            JSchemaType.Object, JSchemaType.Array, JSchemaType.Null
        };

        private static JSchema FromJsonSchema(NJJsonSchema source)
        {
            NJJsonSchema s = source.ActualSchema;
            JSchema result = new JSchema();

            JSchemaType type = JSchemaType.None;
            for (int i = 0; i < njTypes.Length; i++)
            {
                if ((s.Type & njTypes[i]) != 0)
                    type |= jTypes[i];
            }
            // A schema with properties but no type comes back as Object in this stub, whereas
            // Json.NET Schema leaves Type null when the text names no type.
            if (type == JSchemaType.None && s.ActualProperties.Count > 0)
                type = JSchemaType.Object;
            if (type != JSchemaType.None)
                result.Type = type;

            foreach (KeyValuePair<string, JsonSchemaProperty> prop in s.ActualProperties)
                result.Properties.Add(prop.Key, FromJsonSchema(prop.Value));

            if (s.Item != null)
                result.Items.Add(FromJsonSchema(s.Item));
            foreach (NJJsonSchema item in s.Items)
                result.Items.Add(FromJsonSchema(item));

            // A maxItems of 0 leaves MaximumItems null in this stub, whereas Json.NET Schema keeps
            // 0.
            if (s.MaxItems > 0)
                result.MaximumItems = s.MaxItems;
            return result;
        }

        private static void Fill(NJJsonSchema target, JSchema source)
        {
            JsonObjectType type = JsonObjectType.None;
            if (source.Type.HasValue)
            {
                for (int i = 0; i < jTypes.Length; i++)
                {
                    if ((source.Type.Value & jTypes[i]) != 0)
                        type |= njTypes[i];
                }
            }
            target.Type = type;

            foreach (KeyValuePair<string, JSchema> prop in source.Properties)
            {
                JsonSchemaProperty p = new JsonSchemaProperty();
                Fill(p, prop.Value);
                target.Properties[prop.Key] = p;
            }

            // One item is written as a single items schema and several as an array, however the
            // parsed text had them; this stub has no ItemsPositionValidation, which Json.NET
            // Schema uses to tell the two forms apart.
            if (source.Items.Count == 1)
            {
                NJJsonSchema item = new NJJsonSchema();
                Fill(item, source.Items[0]);
                target.Item = item;
            }
            else
            {
                foreach (JSchema i in source.Items)
                {
                    NJJsonSchema item = new NJJsonSchema();
                    Fill(item, i);
                    target.Items.Add(item);
                }
            }

            if (source.MaximumItems.HasValue)
                target.MaxItems = (int)Math.Min(int.MaxValue, source.MaximumItems.Value);
        }
    }
}
