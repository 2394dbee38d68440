namespace Bramenex.Client.Wire
{
    public sealed partial class WireJson : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] NewConnectorCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "Name",
                    ParameterType = typeof(string),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "Url",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "ApiKey",
                    ParameterType = typeof(string),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
            };
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox> NewMailbox
        {
            get => _NewMailbox ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.SettingsBodies.NewMailbox));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox> Create_NewMailbox(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.SettingsBodies.NewMailbox((global::Bramenex.Client.Wire.MailAccount)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => NewMailboxPropInit(options),
                    ConstructorParameterMetadataInitializer = NewMailboxCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.SettingsBodies.NewMailbox).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, types: new global::System.Type[]{typeof(global::Bramenex.Client.Wire.MailAccount), typeof(string)}, modifiers: null),
                    SerializeHandler = NewMailboxSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Bramenex.Client.Wire.SettingsBodies.NewMailbox>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] NewMailboxPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Bramenex.Client.Wire.MailAccount>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.SettingsBodies.NewMailbox),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.SettingsBodies.NewMailbox)obj).Mail,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Mail",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.SettingsBodies.NewMailbox).GetProperty("Mail", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::Bramenex.Client.Wire.MailAccount), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Bramenex.Client.Wire.MailAccount>(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.SettingsBodies.NewMailbox),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.SettingsBodies.NewMailbox)obj).ApiKey,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ApiKey",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.SettingsBodies.NewMailbox).GetProperty("ApiKey", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            return properties;
        }

        private void NewMailboxSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Bramenex.Client.Wire.SettingsBodies.NewMailbox value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            var __value_Mail = value.Mail;
            if (__value_Mail is not null)
            {
                writer.WritePropertyName(PropName_mail);
                MailAccountSerializeHandler(writer, __value_Mail);
            }

            var __value_ApiKey = value.ApiKey;
            if (__value_ApiKey is not null)
            {
                writer.WriteString(PropName_apiKey, __value_ApiKey);
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] NewMailboxCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "Mail",
                    ParameterType = typeof(global::Bramenex.Client.Wire.MailAccount),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
                new()
                {
                    Name = "ApiKey",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
            };
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange> SkillSyncChange
        {
            get => _SkillSyncChange ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange> Create_SkillSyncChange(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange((string)args[0], (string)args[1], (bool)args[2]),
                    PropertyMetadataInitializer = _ => SkillSyncChangePropInit(options),
                    ConstructorParameterMetadataInitializer = SkillSyncChangeCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, types: new global::System.Type[]{typeof(string), typeof(string), typeof(bool)}, modifiers: null),
                    SerializeHandler = SkillSyncChangeSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SkillSyncChangePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange)obj).Password,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Password",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange).GetProperty("Password", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange)obj).NewPassword,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NewPassword",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange).GetProperty("NewPassword", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange),
                Converter = null,
                Getter = static obj => ((global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange)obj).Reset,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Reset",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange).GetProperty("Reset", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);
            return properties;
        }

        private void SkillSyncChangeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Bramenex.Client.Wire.SettingsBodies.SkillSyncChange value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            var __value_Password = value.Password;
            if (__value_Password is not null)
            {
                writer.WriteString(PropName_password, __value_Password);
            }

            var __value_NewPassword = value.NewPassword;
            if (__value_NewPassword is not null)
            {
                writer.WriteString(PropName_newPassword, __value_NewPassword);
            }

            writer.WriteBoolean(PropName_reset, value.Reset);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SkillSyncChangeCtorParamInit()
        {
            return new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    Name = "Password",
                    ParameterType = typeof(string),
                    Position = 0,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new()
                {
                    Name = "NewPassword",
                    ParameterType = typeof(string),
                    Position = 1,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = true,
                },
                new()
                {
                    Name = "Reset",
                    ParameterType = typeof(bool),
                    Position = 2,
                    HasDefaultValue = false,
                    DefaultValue = null,
                    IsNullable = false,
                },
            };
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Skill> Skill
        {
            get => _Skill ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Skill>)Options.GetTypeInfo(typeof(global::Bramenex.Client.Wire.Skill));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Skill> Create_Skill(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Bramenex.Client.Wire.Skill>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Bramenex.Client.Wire.Skill> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Skill> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Bramenex.Client.Wire.Skill>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Bramenex.Client.Wire.Skill{ Id = (string)args[0], Source = (string)args[1], Name = (string)args[2], Title = (string)args[3], Description = (string)args[4], Body = (string)args[5], Sha256 = (string)args[6], Author = (string)args[7], UpdatedAt = (string)args[8], ConflictOf = (string)args[9], Off = (bool)args[10] },
                    PropertyMetadataInitializer = _ => SkillPropInit(options),
                    ConstructorParameterMetadataInitializer = SkillCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Bramenex.Client.Wire.Skill).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = SkillSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Bramenex.Client.Wire.Skill>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
