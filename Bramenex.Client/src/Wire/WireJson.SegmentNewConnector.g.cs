#pragma warning disable CS0162, CS0219, CS8632
#pragma warning restore CS0162, CS0219, CS8632

#nullable enable annotations

namespace Bramenex.Client.Wire
{
    using global::Bramenex.Client.Wire;
    using global::System;
    using global::System.Buffers;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Threading;

    /// <summary>
    /// Provides a source generated context for System.Text.Json serialization.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull, NumberHandling = JsonNumberHandling.Strict, UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.ErrorEnvelope))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.CoreState))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Agent))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Connection))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Connector))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Chat))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Message))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Bramenex.Client.Wire.Message>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Routine))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Skill))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Memory))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.MemoryEntry))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.ModelList))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.ModelInfo))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Meeting))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.MeetingTemplate))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.MeetingSettings))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Speech))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Handshake))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.AuthUrl))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.RoutineRun))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.DirectoryList))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.Empty))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.Process))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.NewConnection))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.DefaultModel))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.NewChat))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.ChatPatch))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.NewMessage))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.Approval))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.ToolPermission))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.TeamLogin))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.TeamChoice))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.MemoryEnabled))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.MemoryText))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.NewMeeting))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.MeetingUpdate))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.MeetingChecked))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.AudioAttachment))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.FieldPatch))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.SummaryPatch))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.ExportTarget))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.NewMeetingTemplate))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.MeetingTemplatePatch))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.MeetingSettingsPatch))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.LiveStart))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.LiveAnswer))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.SpeakersMerge))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.GlossaryTerm))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.Bodies.GlossaryAdded))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.SettingsBodies.NewConnector))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.SettingsBodies.NewMailbox))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.SettingsBodies.SkillSyncChange))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.SkillSync))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.EventData.MessageData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.EventData.TextData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.EventData.TurnEndData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.EventData.MeetingProgressData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.EventData.SpeechProgressData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Bramenex.Client.Wire.EventData.MeetingLiveData))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.15.7010")]
    public sealed partial class WireJson : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Parameter metadata for three init-only members. Each Position is the index into the
        // argument array that the matching object creator reads, so the order here and the order
        // of casts there must change together.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ScheduleCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // IsMemberInitializer marks these entries as init-only members, not real
                    // constructor parameters, so a missing JSON property leaves its slot at the
                    // type default: null for Kind and Time, 0 for Weekday.
                    Name = "Kind",
                    ParameterType = typeof(string),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Time",
                    ParameterType = typeof(string),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Weekday",
                    ParameterType = typeof(int),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Bramenex.Client.Wire.Segment> Segment
        {
            // The first read resolves through Options so that a converter registered on the
            // options can replace this metadata. The result is cached in the field, and later
            // reads skip the lookup.
            get => _Segment ?? (_Segment = (JsonTypeInfo<global::Bramenex.Client.Wire.Segment>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.Segment)));
        }

        // Builds the contract for Segment. It runs only when Options has no metadata yet, and it
        // is reached through the lookup in the Segment property.
        private JsonTypeInfo<global::Bramenex.Client.Wire.Segment> Create_Segment(JsonSerializerOptions options)
        {
            // If the options carry a converter for Segment, that converter's type info is used
            // as-is and none of the object metadata below applies.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.Segment>(options, out JsonTypeInfo<global::Bramenex.Client.Wire.Segment> jsonTypeInfo))
            {
                // ObjectCreator is null, so deserialization always goes through the argument-array
                // creator. Every member is init-only and the setters throw, so the argument array
                // is the only way values reach a new instance.
                JsonObjectInfoValues<global::Bramenex.Client.Wire.Segment> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.Segment()
                    {
                        // Casts use fixed indices that must match Position in
                        // SegmentCtorParamInit. If the two orders differ, a cast hits the wrong
                        // slot: unboxing a double as int throws InvalidCastException, and two
                        // strings in the wrong order swap fields without any error. Absent
                        // properties arrive as defaults, so {"n":2} yields Start 0, End 0, Unsure
                        // false and null strings.
                        N = (int)args[0],
                        Start = (double)args[1],
                        End = (double)args[2],
                        Speaker = (string)args[3],
                        Text = (string)args[4],
                        Unsure = (bool)args[5],
                        Original = (string)args[6]
                    },
                    PropertyMetadataInitializer = _ => SegmentPropInit(options),
                    ConstructorParameterMetadataInitializer = SegmentCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = SegmentSerializeHandler
                };

                // Returns an unconfigured type info. NumberHandling and OriginatingResolver are
                // set after creation.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // No type-level override, so the context-wide Strict handling applies. "start":1.5
                // reads, but "start":"1.5" throws JsonException instead of being parsed from the
                // string.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set on both paths, including when a runtime converter supplied the info, so
            // the info always reports this context as its source.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Describes the seven Segment members. The array length must equal the number of entries
        // filled below, or an index throws or a slot stays null.
        private static JsonPropertyInfo[] SegmentPropInit(JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                // This setter block is shared by every entry: the setter throws because the member
                // is init-only. Plain deserialization never calls it since values come through the
                // creator's arguments, but any path that writes into an existing instance would
                // hit it.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Segment),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Segment)obj).N,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "N",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetProperty("N", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (int), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Index 0 here matches argument position 0 in the creator. Property order and
            // parameter order are kept the same throughout.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Segment),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Segment)obj).Start,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Start",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetProperty("Start", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (double), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Segment),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Segment)obj).End,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "End",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetProperty("End", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (double), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
        
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Segment),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Segment)obj).Speaker,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Speaker",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetProperty("Speaker", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (string), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            // Speaker is declared non-nullable. These flags take effect only when the options
            // respect nullable annotations, and the context attribute does not turn that on. So a
            // JSON null or a missing "speaker" still yields a null Speaker.
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;
        
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Segment),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Segment)obj).Text,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Text",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetProperty("Text", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Text follows the same nullability rule as Speaker: null is accepted on read unless
            // nullable annotations are enforced.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;
        
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Segment),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Segment)obj).Unsure,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Unsure",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetProperty("Unsure", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (bool), global::System.Array.Empty<global::System.Type>(), null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
        
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.Segment),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.Segment)obj).Original,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Original",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Segment).GetProperty("Original", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Original is non-nullable as well. It is usually absent, and then it reads back as
            // null, not an empty string.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            return properties;
        }

        // Fast writer for Segment. It is used when the options are compatible with this context's
        // settings; otherwise the metadata above drives writing. Members are written in
        // declaration order.
        private void SegmentSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Bramenex.Client.Wire.Segment? value)
        {
            // A null Segment becomes the JSON literal null and is never omitted. This keeps array
            // slots and top-level values well-formed.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Numbers and the bool are always written, even when zero or false. WhenWritingNull
            // skips only null references, so a segment with N = 0 still carries its index.
            writer.WriteNumber(PropName_n, value.N);
            // Utf8JsonWriter rejects NaN and infinities with ArgumentException. Start and End must
            // be finite, because Strict handling allows no named float literals.
            writer.WriteNumber(PropName_start, value.Start);
            writer.WriteNumber(PropName_end, value.End);
            {
                // Null strings are left out entirely, which matches WhenWritingNull. Example: N =
                // 3, Start = 1.5, End = 4.25, Text = "hi", Unsure = false and null Speaker and
                // Original produce five members, with no speaker or original key. Reading that
                // back restores nulls, so the round trip holds.
                var __value = value.Speaker;
                if (__value != null)
                {
                    writer.WriteString(PropName_speaker, __value);
                }
            }
            {
                var __value = value.Text;
                if (__value != null)
                {
                    writer.WriteString(PropName_text, __value);
                }
            }
            // Unsure is written even when false. A reader can't tell "false" from "absent" anyway,
            // since both read as false.
            writer.WriteBoolean(PropName_unsure, value.Unsure);
            {
                var __value = value.Original;
                if (__value != null)
                {
                    writer.WriteString(PropName_original, __value);
                }
            }
            // The object is closed after all seven members. The writer's depth checks require
            // start and end to stay paired on every path past the null check.
            writer.WriteEndObject();
        }

        // Positions 0 to 6 must match the args indices used in Create_Segment. Because every entry
        // is a member initializer, none of them is a required constructor argument, and any may be
        // missing from the JSON.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SegmentCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "N",
                    ParameterType = typeof(int),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Start",
                    ParameterType = typeof(double),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "End",
                    ParameterType = typeof(double),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Speaker",
                    ParameterType = typeof(string),
                    Position = 3,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Text",
                    ParameterType = typeof(string),
                    Position = 4,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Unsure",
                    ParameterType = typeof(bool),
                    Position = 5,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Original",
                    ParameterType = typeof(string),
                    Position = 6,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Bramenex.Client.SettingsBodies.NewConnector> NewConnector
        {
            // Same lazy lookup as Segment: options-level converters take precedence, and the
            // resolved info is cached in the field.
            get => _NewConnector ?? (_NewConnector = (JsonTypeInfo<global::Bramenex.Client.SettingsBodies.NewConnector>)Options.GetTypeInfo(typeof(global::Bramenex.Client.SettingsBodies.NewConnector)));
        }

        // Builds the contract for the new-connector body. Unlike Segment, the type has a real
        // three-argument constructor, so its values are bound by parameter, not by initializer.
        private JsonTypeInfo<global::Bramenex.Client.SettingsBodies.NewConnector> Create_NewConnector(JsonSerializerOptions options)
        {
            // A converter registered on the options for NewConnector replaces everything below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.SettingsBodies.NewConnector>(options, out JsonTypeInfo<global::Bramenex.Client.SettingsBodies.NewConnector> jsonTypeInfo))
            {
                // With no parameterless creator, every read calls the constructor. The args order
                // Name, Url, ApiKey must match both the constructor signature and
                // NewConnectorCtorParamInit.
                JsonObjectInfoValues<global::Bramenex.Client.SettingsBodies.NewConnector> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.SettingsBodies.NewConnector(
                        (string)args[0],
                        (string)args[1],
                        (string)args[2]),
                    PropertyMetadataInitializer = _ => NewConnectorPropInit(options),
                    ConstructorParameterMetadataInitializer = NewConnectorCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Bramenex.Client.SettingsBodies.NewConnector).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(string), typeof(string), typeof(string) }, null),
                    SerializeHandler = NewConnectorSerializeHandler
                };

                // Created first and adjusted afterwards, as for Segment.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // This body has no numeric members, so the Strict context setting has nothing to
                // act on here. Clearing it only keeps the type from overriding the context.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set whether or not a runtime converter was found.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        // Three members, all strings. The array length must stay equal to the number of entries.
        private static JsonPropertyInfo[] NewConnectorPropInit(JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // Name is init-only on the type, so the setter throws. Reads fill it only through
                // constructor argument 0.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.SettingsBodies.NewConnector),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.SettingsBodies.NewConnector)obj).Name,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.SettingsBodies.NewConnector).GetProperty("Name", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // The non-null flags for Name are enforced only when nullable annotations are
            // respected, which the context attribute does not enable. A missing "name" therefore
            // reaches the constructor as null.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
        
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.SettingsBodies.NewConnector),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.SettingsBodies.NewConnector)obj).Url,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Url",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.SettingsBodies.NewConnector).GetProperty("Url", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Url follows the same rule. Nothing here checks its form, so any string, including an
            // empty one, passes through.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
        
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.SettingsBodies.NewConnector),
                
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.SettingsBodies.NewConnector)obj).ApiKey,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ApiKey",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.SettingsBodies.NewConnector).GetProperty("ApiKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof (string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // ApiKey follows the same rule. A missing key reaches the constructor as null.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        // Fast writer for the request body. Members are written in declaration order, and null
        // strings are dropped.
        private void NewConnectorSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Bramenex.Client.SettingsBodies.NewConnector? value)
        {
            // A null body is written as JSON null, not as an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            {
                // When Name is null the key is omitted, so the service sees a missing member, not
                // "name":null. Example: Name "Docs", Url null, ApiKey "k" writes two members.
                var __value = value.Name;
                if (__value != null)
                {
                    writer.WriteString(PropName_name, __value);
                }
            }
            {
                var __value = value.Url;
                if (__value != null)
                {
                    writer.WriteString(PropName_url, __value);
                }
            }
            {
                // The key is written only when non-null, under the same WhenWritingNull rule as
                // the other strings. An empty string is still written.
                var __value = value.ApiKey;
                if (__value != null)
                {
                    writer.WriteString(PropName_apiKey, __value);
                }
            }
            // The object is always closed once it is opened. The early null return happens before
            // WriteStartObject, so depth stays balanced.
            writer.WriteEndObject();
        }
    }
}
