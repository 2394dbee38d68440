#pragma warning disable CS8669

namespace Bramenex.Client.Wire {
    public sealed partial class WireJson : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes a Chat as one JSON object. Null string and list members are left out entirely,
        /// while the five booleans are always written. A reader on the other side must therefore
        /// treat a missing key as null. For example, a chat with Id "c1", a null Title, Running
        /// true and null Skills gives an object with an id key and no title or skills keys. That
        /// object still carries running true and waiting, auto, outside and archived as false.
        /// </summary>
        private void ChatSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Bramenex.Client.Wire.Chat value)
        {
            // A null Chat becomes a JSON null rather than an empty object, so the caller sees the
            // absence of the whole record.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? __value_Id = value.Id;
            if (__value_Id != null)
            {
                writer.WriteString(PropName_id, __value_Id);
            }
            string? __value_AgentId = value.AgentId;
            if (__value_AgentId != null)
            {
                writer.WriteString(PropName_agentId, __value_AgentId);
            }
            string? __value_Title = value.Title;
            if (__value_Title != null)
            {
                writer.WriteString(PropName_title, __value_Title);
            }
            string? __value_CreatedAt = value.CreatedAt;
            if (__value_CreatedAt != null)
            {
                writer.WriteString(PropName_createdAt, __value_CreatedAt);
            }
            string? __value_UpdatedAt = value.UpdatedAt;
            if (__value_UpdatedAt != null)
            {
                writer.WriteString(PropName_updatedAt, __value_UpdatedAt);
            }
            string? __value_RoutineId = value.RoutineId;
            if (__value_RoutineId != null)
            {
                writer.WriteString(PropName_routineId, __value_RoutineId);
            }
            string? __value_MeetingId = value.MeetingId;
            if (__value_MeetingId != null)
            {
                writer.WriteString(PropName_meetingId, __value_MeetingId);
            }
            writer.WriteBoolean(PropName_running, value.Running);
            writer.WriteBoolean(PropName_waiting, value.Waiting);
            writer.WriteBoolean(PropName_auto, value.Auto);
            string? __value_Model = value.Model;
            if (__value_Model != null)
            {
                writer.WriteString(PropName_model, __value_Model);
            }
            string? __value_Effort = value.Effort;
            if (__value_Effort != null)
            {
                writer.WriteString(PropName_effort, __value_Effort);
            }
            string? __value_Folder = value.Folder;
            if (__value_Folder != null)
            {
                writer.WriteString(PropName_folder, __value_Folder);
            }
            // The connector ids are written through the shared string-list handler, so they follow
            // the same null-item rules as Skills.
            global::System.Collections.Generic.IReadOnlyList<string>? __value_Connectors = value.Connectors;
            if (__value_Connectors != null)
            {
                writer.WritePropertyName(PropName_connectors);
                IReadOnlyListStringSerializeHandler(writer, __value_Connectors);
            }
            writer.WriteBoolean(PropName_outside, value.Outside);
            writer.WriteBoolean(PropName_archived, value.Archived);
            global::System.Collections.Generic.IReadOnlyList<string>? __value_Skills = value.Skills;
            if (__value_Skills != null)
            {
                writer.WritePropertyName(PropName_skills);
                IReadOnlyListStringSerializeHandler(writer, __value_Skills);
            }
            // Messages come last and are written through their own list handler. This keeps the
            // small scalar fields ahead of the largest member in the output.
            global::System.Collections.Generic.IReadOnlyList<global::Bramenex.Client.Wire.Message>? __value_Messages = value.Messages;
            if (__value_Messages != null)
            {
                writer.WritePropertyName(PropName_messages);
                IReadOnlyListMessageSerializeHandler(writer, __value_Messages);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists every Chat member the reader fills when building a Chat. Each Position must equal
        /// the index into the args array that the Chat creator reads. Reordering, adding or
        /// removing an entry without updating that creator misassigns or drops values.
        /// IsMemberInitializer true means the values are set through the object initializer, not
        /// passed to a constructor.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ChatCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "AgentId",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Title",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "CreatedAt",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "UpdatedAt",
                ParameterType = typeof(string),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "RoutineId",
                ParameterType = typeof(string),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "MeetingId",
                ParameterType = typeof(string),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Running",
                ParameterType = typeof(bool),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Waiting",
                ParameterType = typeof(bool),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Auto",
                ParameterType = typeof(bool),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Model",
                ParameterType = typeof(string),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Effort",
                ParameterType = typeof(string),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Folder",
                ParameterType = typeof(string),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                // Connectors is the only Chat entry marked nullable here. Every other reference
                // member is declared non-nullable, Skills and Messages included.
                Name = "Connectors",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 13,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Outside",
                ParameterType = typeof(bool),
                Position = 14,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Archived",
                ParameterType = typeof(bool),
                Position = 15,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Skills",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<string>),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Messages",
                ParameterType = typeof(global::System.Collections.Generic.IReadOnlyList<global::Bramenex.Client.Wire.Message>),
                Position = 17,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Resolves the Connection metadata from Options on first use and caches it in _Connection.
        /// Later reads reuse the cached instance. The assignment is not locked, so concurrent first
        /// reads may each resolve before one result is kept.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connection> Connection
        {
            get => _Connection ?? (_Connection = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connection>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.Connection)));
        }

        /// <summary>
        /// Builds the metadata used to read and write Connection. A converter registered for
        /// Connection at run time takes over, and then the object metadata below is never built.
        /// OriginatingResolver is set to this context on both paths.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connection> Create_Connection(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.Connection>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connection> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Connection> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Connection>
                {
                    // Connection has no parameterless creation path. Every read builds the object
                    // through the args-based creator, because all six members are init-only.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.Connection
                    {
                        // The args indices 0 to 5 must match the Position values in
                        // ConnectionCtorParamInit. The casts assume each slot already holds a
                        // value of the listed type.
                        Id = ((string)args[0]),
                        Name = ((string)args[1]),
                        Kind = ((string)args[2]),
                        BaseURL = ((string)args[3]),
                        HasKey = ((bool)args[4]),
                        Managed = ((bool)args[5])
                    },
                    PropertyMetadataInitializer = _ => ConnectionPropInit(options),
                    ConstructorParameterMetadataInitializer = ConnectionCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connection).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ConnectionSerializeHandler
                };
                // NumberHandling null leaves number handling to the options. Connection carries no
                // numeric members anyway.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Bramenex.Client.Wire.Connection>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the six Connection members. The array size must equal the number of entries
        /// filled below.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ConnectionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Connection),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Connection)obj).Id,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connection).GetProperty("Id", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            // The string members are marked non-nullable for both getting and setting. Options
            // that enforce nullable annotations can then reject a null for Id, Name, Kind or
            // BaseURL.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Connection),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Connection)obj).Name,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connection).GetProperty("Name", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Connection),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Connection)obj).Kind,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connection).GetProperty("Kind", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Connection),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Connection)obj).BaseURL,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BaseURL",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connection).GetProperty("BaseURL", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            // HasKey carries only whether a key exists, so the key itself never appears in a
            // Connection object. It is a value type, so no nullability flags are set for it or for
            // Managed.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Connection),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Connection)obj).HasKey,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HasKey",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connection).GetProperty("HasKey", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Connection),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Connection)obj).Managed,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Managed",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connection).GetProperty("Managed", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            return properties;
        }

        /// <summary>
        /// Writes a Connection as one JSON object in a fixed key order: id, name, kind, baseURL,
        /// hasKey, managed. Null strings are skipped. The two booleans are always present, so a
        /// Connection with only Id "p1" still produces hasKey false and managed false.
        /// </summary>
        private void ConnectionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Bramenex.Client.Wire.Connection value)
        {
            // A null Connection becomes a JSON null, matching the Chat writer.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? __value_Id = value.Id;
            if (__value_Id != null)
            {
                writer.WriteString(PropName_id, __value_Id);
            }
            string? __value_Name = value.Name;
            if (__value_Name != null)
            {
                writer.WriteString(PropName_name, __value_Name);
            }
            string? __value_Kind = value.Kind;
            if (__value_Kind != null)
            {
                writer.WriteString(PropName_kind, __value_Kind);
            }
            string? __value_BaseURL = value.BaseURL;
            if (__value_BaseURL != null)
            {
                writer.WriteString(PropName_baseURL, __value_BaseURL);
            }
            writer.WriteBoolean(PropName_hasKey, value.HasKey);
            writer.WriteBoolean(PropName_managed, value.Managed);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Position values 0 to 5 are the args indices that the Connection creator reads. All six
        /// are set through the object initializer.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ConnectionCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Id",
                ParameterType = typeof(string),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Name",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Kind",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "BaseURL",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "HasKey",
                ParameterType = typeof(bool),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
            {
                Name = "Managed",
                ParameterType = typeof(bool),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Resolves and caches the Connector metadata the same way as Connection. The same unlocked
        /// first-use caching applies.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connector> Connector
        {
            get => _Connector ?? (_Connector = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connector>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.Connector)));
        }

        /// <summary>
        /// Builds the metadata used to read and write Connector. A converter registered for
        /// Connector at run time takes precedence, and only OriginatingResolver is then set.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connector> Create_Connector(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.Connector>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Connector> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Connector> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Connector>
                {
                    // Connector is likewise created only through the args-based creator. This
                    // suits init-only members.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.Connector
                    {
                        // The args indices 0 to 9 must stay aligned with ConnectorCtorParamInit.
                        // Error, Mail, Permissions and Tools are cast straight from their slots,
                        // so a slot holding the wrong type throws an InvalidCastException during a
                        // read. A null in those reference slots passes through the cast.
                        Id = ((string)args[0]),
                        Name = ((string)args[1]),
                        Url = ((string)args[2]),
                        HasKey = ((bool)args[3]),
                        SignIn = ((string)args[4]),
                        Error = ((global::Bramenex.Client.Wire.WireError)args[5]),
                        Mail = ((global::Bramenex.Client.Wire.MailAccount)args[6]),
                        Permissions = ((global::System.Collections.Generic.IReadOnlyDictionary<string, string>)args[7]),
                        Tools = ((global::System.Collections.Generic.IReadOnlyList<global::Bramenex.Client.Wire.ConnectorTool>)args[8]),
                        Blocked = ((bool)args[9])
                    },
                    PropertyMetadataInitializer = _ => ConnectorPropInit(options),
                    ConstructorParameterMetadataInitializer = ConnectorCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Connector).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = ConnectorSerializeHandler
                };
                // NumberHandling null defers to the options for any numbers nested inside
                // Connector members.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Bramenex.Client.Wire.Connector>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
