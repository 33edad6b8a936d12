using System.Text.Json;
using System.Text.Json.Serialization;

namespace evdaro.CameraCapture;

/// <summary>
/// Json converter for camera settings.
/// </summary>
public class JsonCameraSettingsConverter : JsonConverter<ICameraCaptureSettings>
{
    #region Constructors

    /// <summary>
    /// Initialized a new instance.
    /// </summary>
    public JsonCameraSettingsConverter()
    {
    }

    /// <summary>
    /// Determines whether the converter can convert the specified type.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public override bool CanConvert(Type type)
    {
        return typeof(ICameraCaptureSettings).IsAssignableFrom(type);
    }

    /// <summary>
    /// Reads and converts the JSON to an object.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="typeToConvert"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    /// <exception cref="JsonException"></exception>
    /// <exception cref="NotSupportedException"></exception>
    public override ICameraCaptureSettings Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The expected shape is an object with TypeDiscriminator first, then TypeValue. Property
        // order matters.
        if (reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        if (!reader.Read() || reader.TokenType != JsonTokenType.PropertyName || reader.GetString() != "TypeDiscriminator")
        {
            throw new JsonException();
        }

        if (!reader.Read() || reader.TokenType != JsonTokenType.String)
        {
            throw new JsonException();
        }

        ICameraCaptureSettings record = null;

        // This is the full type name written by Write. Renaming or moving a settings class breaks
        // loading of saved JSON.
        string typeDiscriminator = reader.GetString();

        // GetString throws if this token is not a property name or string.
        if (!reader.Read() || reader.GetString() != "TypeValue")
        {
            throw new JsonException();
        }

        if (!reader.Read() || reader.TokenType != JsonTokenType.StartObject)
        {
            throw new JsonException();
        }

        foreach (var item in CameraCaptureSettingsTypes.AllCameraSettingsTypes)
        {
            if (item.FullName == typeDiscriminator)
            {
                // Deserialize is called without options, so settings given to the outer serializer
                // do not apply to the inner object.
                record = (ICameraCaptureSettings)JsonSerializer.Deserialize(ref reader, item);
                break;
            }
        }

        // An unknown discriminator throws NotSupportedException, not JsonException.
        if (record == null)
        {
            throw new NotSupportedException();
        }

        // The reader is on the inner object's end after Deserialize, so the next token must close
        // the wrapper.
        if (!reader.Read() || reader.TokenType != JsonTokenType.EndObject)
        {
            throw new JsonException();
        }

        return record;
    }

    /// <summary>
    /// Writes the specified object to JSON.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="value"></param>
    /// <param name="options"></param>
    public override void Write(Utf8JsonWriter writer, ICameraCaptureSettings value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();

        string type = value.GetType().FullName;
        writer.WriteString("TypeDiscriminator", type);

        writer.WritePropertyName("TypeValue");
        // Serializing as object writes the runtime type's members, not just those on the
        // interface.
        JsonSerializer.Serialize<object>(writer, value);

        writer.WriteEndObject();
    }

    #endregion
}
