namespace Bramenex.Client.Wire;

	public sealed partial class WireJson : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
	{
			private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Speech> Create_Speech(global::System.Text.Json.JsonSerializerOptions options)
			{
				if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.Speech>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Speech> jsonTypeInfo))
				{
					global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Speech> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Speech>
					{
						ObjectCreator = null,
						ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.Speech(){ Status = (global::Bramenex.Client.Wire.SpeechStatus)args[0], Progress = (double)args[1], Size = (long)args[2], Error = (global::Bramenex.Client.Wire.WireError)args[3] },
						PropertyMetadataInitializer = _ => SpeechPropInit(options),
						ConstructorParameterMetadataInitializer = SpeechCtorParamInit,
						ConstructorAttributeProviderFactory = () => typeof(global::Bramenex.Client.Wire.Speech).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
						SerializeHandler = SpeechSerializeHandler
					};

					jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
					jsonTypeInfo.NumberHandling = null;
				}

				jsonTypeInfo.OriginatingResolver = this;
				return jsonTypeInfo;
			}
			private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SpeechPropInit(global::System.Text.Json.JsonSerializerOptions options)
			{
				var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

				var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Bramenex.Client.Wire.SpeechStatus>
				{
					IsProperty = true,
					IsPublic = true,
					IsVirtual = false,
					DeclaringType = typeof(global::Bramenex.Client.Wire.Speech),
					Converter = null,
					Getter = static obj => ((global::Bramenex.Client.Wire.Speech)obj).Status,
					Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
					IgnoreCondition = null,
					HasJsonInclude = false,
					IsExtensionData = false,
					NumberHandling = null,
					PropertyName = "Status",
					JsonPropertyName = null,
					AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Speech).GetProperty("Status", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::Bramenex.Client.Wire.SpeechStatus), global::System.Array.Empty<global::System.Type>(), modifiers: null),
				};
				properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

				var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
				{
					IsProperty = true,
					IsPublic = true,
					IsVirtual = false,
					DeclaringType = typeof(global::Bramenex.Client.Wire.Speech),
					Converter = null,
					Getter = static obj => ((global::Bramenex.Client.Wire.Speech)obj).Progress,
					Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
					IgnoreCondition = null,
					HasJsonInclude = false,
					IsExtensionData = false,
					NumberHandling = null,
					PropertyName = "Progress",
					JsonPropertyName = null,
					AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Speech).GetProperty("Progress", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
				};
				properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

				var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
				{
					IsProperty = true,
					IsPublic = true,
					IsVirtual = false,
					DeclaringType = typeof(global::Bramenex.Client.Wire.Speech),
					Converter = null,
					Getter = static obj => ((global::Bramenex.Client.Wire.Speech)obj).Size,
					Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
					IgnoreCondition = null,
					HasJsonInclude = false,
					IsExtensionData = false,
					NumberHandling = null,
					PropertyName = "Size",
					JsonPropertyName = null,
					AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Speech).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(long), global::System.Array.Empty<global::System.Type>(), modifiers: null),
				};
				properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

				var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Bramenex.Client.Wire.WireError>
				{
					IsProperty = true,
					IsPublic = true,
					IsVirtual = false,
					DeclaringType = typeof(global::Bramenex.Client.Wire.Speech),
					Converter = null,
					Getter = static obj => ((global::Bramenex.Client.Wire.Speech)obj).Error,
					Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
					IgnoreCondition = null,
					HasJsonInclude = false,
					IsExtensionData = false,
					NumberHandling = null,
					PropertyName = "Error",
					JsonPropertyName = null,
					AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Speech).GetProperty("Error", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, typeof(global::Bramenex.Client.Wire.WireError), global::System.Array.Empty<global::System.Type>(), modifiers: null),
				};
				properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

				return properties;
			}

			private void SpeechSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Bramenex.Client.Wire.Speech? value)
			{
				if (value == null)
				{
					writer.WriteNullValue();
					return;
				}

				writer.WriteStartObject();
				writer.WritePropertyName(PropName_status);
				global::System.Text.Json.JsonSerializer.Serialize(writer, value.Status, SpeechStatus);
				writer.WriteNumber(PropName_progress, value.Progress);
				writer.WriteNumber(PropName_size, value.Size);

				{
					var __value = value.Error;
					if (__value != null)
					{
						writer.WritePropertyName(PropName_error);
						var wireError = __value;
						WireErrorSerializeHandler(writer, wireError);
					}
				}

				writer.WriteEndObject();
			}
			private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SpeechCtorParamInit() => [
				new()
				{
					Name = "Status",
					ParameterType = typeof(global::Bramenex.Client.Wire.SpeechStatus),
					Position = 0,
					IsNullable = false,
					IsMemberInitializer = true
				},
				new()
				{
					Name = "Progress",
					ParameterType = typeof(double),
					Position = 1,
					IsNullable = false,
					IsMemberInitializer = true
				},
				new()
				{
					Name = "Size",
					ParameterType = typeof(long),
					Position = 2,
					IsNullable = false,
					IsMemberInitializer = true
				},
				new()
				{
					Name = "Error",
					ParameterType = typeof(global::Bramenex.Client.Wire.WireError),
					Position = 3,
					IsNullable = true,
					IsMemberInitializer = true
				},
			];
				/// <summary>
		/// The associated <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo{T}"/> for <see cref="global::Bramenex.Client.Wire.SpeechStatus"/>.
		/// </summary>
		public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SpeechStatus> SpeechStatus
		{
			get => _SpeechStatus ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SpeechStatus>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.SpeechStatus));
		}

		private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SpeechStatus> Create_SpeechStatus(global::System.Text.Json.JsonSerializerOptions options)
		{
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.SpeechStatus>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SpeechStatus> jsonTypeInfo))
			{
				global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Bramenex.Client.Wire.SpeechStatus),
					new global::Bramenex.Client.Wire.WireEnumConverter<global::Bramenex.Client.Wire.SpeechStatus>(), options, isForTypeInfo: true);
				jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Bramenex.Client.Wire.SpeechStatus>(options, converter);
			}

			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}
				/// <summary>
		/// The associated <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo{T}"/> for <see cref="global::Bramenex.Client.Wire.Team"/>.
		/// </summary>
		public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Team> Team
		{
			get => _Team ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Team>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.Team));
		}
			private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Team> Create_Team(global::System.Text.Json.JsonSerializerOptions options)
			{
				if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.Team>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Team> jsonTypeInfo))
				{
					global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Team> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Team>
					{
						ObjectCreator = null,
						ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.Team(){ ServerURL = (string?)args[0], Email = (string?)args[1], Name = (string?)args[2], Teams = (global::System.Collections.Generic.IReadOnlyList<global::Bramenex.Client.Wire.TeamMembership>?)args[3], TeamId = (string?)args[4], SyncedAt = (string?)args[5], DefaultModel = (string?)args[6], Connectors = (global::Bramenex.Client.Wire.TeamConnectors?)args[7], Error = (global::Bramenex.Client.Wire.WireError?)args[8] },
						PropertyMetadataInitializer = _ => TeamPropInit(options),
						ConstructorParameterMetadataInitializer = TeamCtorParamInit,
						ConstructorAttributeProviderFactory = () => typeof(global::Bramenex.Client.Wire.Team).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
						SerializeHandler = TeamSerializeHandler
					};

					jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
					jsonTypeInfo.NumberHandling = null;
				}

				jsonTypeInfo.OriginatingResolver = this;
				return jsonTypeInfo;
			}
	}
