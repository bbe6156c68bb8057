using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Remoting
{
  /// <summary>
  /// Turns messages into JSON bytes and back for one API version.
  /// Every argument travels with its type name, so the receiver gets values of the types the sender passed.
  /// A value of a contract type travels under the contract's name ("version_Name") with its Member properties only,
  /// and comes back as the receiver's ConstructClass for that contract, or as the sender's class where the receiver
  /// has none. A HasSurrogateType class travels as its surrogate, and a type with a custom serializer as the bytes
  /// that serializer makes.
  /// </summary>
  public class Serializer
  {
    private static readonly ConcurrentDictionary<Type, KeyValuePair<SerializeFunc, DeserializeFunc>> _customSerializers = new ConcurrentDictionary<Type, KeyValuePair<SerializeFunc, DeserializeFunc>>();

    private readonly VersionInfo _versionInfo;
    private readonly Dictionary<Type, Type> _subTypes;
    private readonly Dictionary<string, Type> _registeredTypes;
    private readonly Dictionary<Type, Type> _surrogates = new Dictionary<Type, Type>();
    private readonly ConcurrentDictionary<Type, string> _contractNames = new ConcurrentDictionary<Type, string>();
    private readonly DefaultSerializationBinder _defaultBinder = new DefaultSerializationBinder();
    private readonly ContractBinder _binder;
    private readonly JsonSerializer _json;

    public Serializer(VersionInfo versionInfo, Dictionary<Type, Type> subTypes, Dictionary<string, Type> registeredTypes, List<Type> surrogatedTypes)
    {
      _versionInfo = versionInfo;
      _subTypes = subTypes ?? new Dictionary<Type, Type>();
      _registeredTypes = registeredTypes;

      foreach (var type in surrogatedTypes ?? new List<Type>())
        _surrogates[type] = type.GetTypeInfo().GetCustomAttribute<HasSurrogateType>().SurrogateType;

      _binder = new ContractBinder(this);
      _json = JsonSerializer.Create(new JsonSerializerSettings
      {
        TypeNameHandling = TypeNameHandling.Auto,
        SerializationBinder = _binder,
        ContractResolver = new ContractResolver(versionInfo.Version),
        Converters = { new CustomConverter(), new SurrogateConverter(this), new IPAddressConverter() },
        DateParseHandling = DateParseHandling.None
      });
    }

    /// <summary>
    /// Values of type T travel as the bytes serialize makes, and deserialize turns them back.
    /// </summary>
    public static void RegisterCustomSerializer<T>(SerializeFunc serialize, DeserializeFunc deserialize)
    {
      _customSerializers[typeof(T)] = new KeyValuePair<SerializeFunc, DeserializeFunc>(serialize, deserialize);
    }

    internal byte[] Serialize(Message message)
    {
      var json = new JObject
      {
        ["Type"] = (int)message.Type,
        ["MessageID"] = message.MessageID,
        ["Contract"] = message.Contract,
        ["FunctionName"] = message.FunctionName,
        ["Args"] = message.Args == null ? JValue.CreateNull() : new JArray(message.Args.Select(ToToken)),
        ["Error"] = message.Error == null ? JValue.CreateNull() : JObject.FromObject(message.Error)
      };

      return Encoding.UTF8.GetBytes(json.ToString(Formatting.None));
    }

    internal Message Deserialize(byte[] bytes)
    {
      JObject json;

      using (var reader = new JsonTextReader(new StreamReader(new MemoryStream(bytes), Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
        json = JObject.Load(reader);

      var args = json["Args"] is JArray array ? array.Select(FromToken).ToArray() : null;
      var message = new Message((MessageType)(int)json["Type"], (string)json["Contract"], (string)json["FunctionName"], args);
      message.MessageID = (int)json["MessageID"];

      if (json["Error"].Type != JTokenType.Null)
        message.Error = json["Error"].ToObject<RemoteError>();

      return message;
    }

    private JToken ToToken(object value)
    {
      if (value == null)
        return JValue.CreateNull();

      value = ToSurrogate(value);
      _binder.BindToName(value.GetType(), out var assemblyName, out var typeName);

      return new JObject { ["t"] = typeName, ["a"] = assemblyName, ["v"] = JToken.FromObject(value, _json) };
    }

    private object FromToken(JToken token)
    {
      if (token.Type == JTokenType.Null)
        return null;

      return token["v"].ToObject(_binder.BindToType((string)token["a"], (string)token["t"]), _json);
    }

    private bool HasSurrogate(Type type)
    {
      return _surrogates.ContainsKey(type.IsGenericType ? type.GetGenericTypeDefinition() : type);
    }

    private object ToSurrogate(object value)
    {
      var type = value.GetType();

      if (!_surrogates.TryGetValue(type.IsGenericType ? type.GetGenericTypeDefinition() : type, out var surrogate))
        return value;

      var conversion = surrogate.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(type.GetMethods(BindingFlags.Public | BindingFlags.Static))
        .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == surrogate && m.GetParameters()[0].ParameterType.IsAssignableFrom(type));

      if (conversion == null)
        throw new InvalidOperationException("No implicit conversion from " + type.FullName + " to its surrogate " + surrogate.FullName);

      return conversion.Invoke(null, new[] { value });
    }

    /// <summary>
    /// "version_Name" of the most derived contract type of this version that type is or implements, else null.
    /// </summary>
    private string GetContractName(Type type)
    {
      return _contractNames.GetOrAdd(type, t =>
      {
        var contracts = _versionInfo.Types.Where(c => c.IsAssignableFrom(t)).Distinct().ToList();
        var contract = contracts.FirstOrDefault(c => !contracts.Any(other => other != c && c.IsAssignableFrom(other)));

        return contract == null ? null : contract.GetTypeInfo().GetCustomAttribute<Contract>().Version + "_" + contract.Name;
      });
    }

    /// <summary>
    /// Names a contract type's value "contract:class" and binds it back to the receiver's ConstructClass for the
    /// contract, else to the class; other types keep their own names.
    /// </summary>
    private class ContractBinder : ISerializationBinder
    {
      private readonly Serializer _owner;

      public ContractBinder(Serializer owner)
      {
        _owner = owner;
      }

      public void BindToName(Type serializedType, out string assemblyName, out string typeName)
      {
        _owner._defaultBinder.BindToName(serializedType, out assemblyName, out typeName);

        var contractName = _owner.GetContractName(serializedType);

        if (contractName != null)
          typeName = contractName + ":" + typeName;
      }

      public Type BindToType(string assemblyName, string typeName)
      {
        var separator = typeName.IndexOf(':');

        if (separator >= 0)
        {
          if (_owner._registeredTypes.TryGetValue(typeName.Substring(0, separator), out var contract) && _owner._subTypes.TryGetValue(contract, out var subType))
            return subType;

          typeName = typeName.Substring(separator + 1);
        }

        return _owner._defaultBinder.BindToType(assemblyName, typeName);
      }
    }

    /// <summary>
    /// Keeps a contract type's Member properties only and a Remotable's settable ones, and calls the
    /// BeforeSerialize, AfterDeserialize and ISerializeProcessor hooks.
    /// </summary>
    private class ContractResolver : DefaultContractResolver
    {
      private readonly int _version;

      public ContractResolver(int version)
      {
        _version = version;
      }

      protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
      {
        var properties = base.CreateProperties(type, memberSerialization);
        var contracts = type.GetInterfaces().Where(i => i.GetTypeInfo().IsDefined(typeof(Contract), false)).ToList();

        if (contracts.Count > 0)
        {
          var members = new HashSet<string>(contracts.SelectMany(i => i.GetProperties()).Where(p => p.IsDefined(typeof(Member), false)).Select(p => p.Name));
          return properties.Where(p => members.Contains(p.UnderlyingName)).ToList();
        }

        if (typeof(Remotable).IsAssignableFrom(type))
          return properties.Where(p => p.Writable).ToList();

        return properties;
      }

      protected override JsonObjectContract CreateObjectContract(Type objectType)
      {
        var contract = base.CreateObjectContract(objectType);

        foreach (var method in MarkedMethods(objectType, typeof(BeforeSerialize)))
          contract.OnSerializingCallbacks.Add((o, context) => method.Invoke(o, null));

        foreach (var method in MarkedMethods(objectType, typeof(AfterDeserialize)))
          contract.OnDeserializedCallbacks.Add((o, context) => method.Invoke(o, null));

        if (typeof(ISerializeProcessor).IsAssignableFrom(objectType))
        {
          contract.OnSerializingCallbacks.Add((o, context) => ((ISerializeProcessor)o).SerializePhaseChange(_version, SerializePhase.PreSerialize));
          contract.OnSerializedCallbacks.Add((o, context) => ((ISerializeProcessor)o).SerializePhaseChange(_version, SerializePhase.PostSerialize));
          contract.OnDeserializingCallbacks.Add((o, context) => ((ISerializeProcessor)o).SerializePhaseChange(_version, SerializePhase.PreDeserialize));
          contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializeProcessor)o).SerializePhaseChange(_version, SerializePhase.PostDeserialize));
        }

        return contract;
      }

      /// <summary>
      /// The type's methods that carry the attribute, on the type or on the interface method they implement.
      /// </summary>
      private static IEnumerable<MethodInfo> MarkedMethods(Type type, Type attribute)
      {
        var ownMethods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.IsDefined(attribute, false));
        var interfaceMethods = type.IsInterface ? Enumerable.Empty<MethodInfo>() : type.GetInterfaces().SelectMany(i =>
        {
          var map = type.GetInterfaceMap(i);
          return map.TargetMethods.Where((m, index) => map.InterfaceMethods[index].IsDefined(attribute, false));
        });

        return ownMethods.Concat(interfaceMethods).Distinct().ToList();
      }
    }

    private class CustomConverter : JsonConverter
    {
      public override bool CanConvert(Type objectType)
      {
        return _customSerializers.ContainsKey(objectType);
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        writer.WriteValue(_customSerializers[value.GetType()].Key(value));
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
        var bytes = serializer.Deserialize<byte[]>(reader);
        return bytes == null ? null : _customSerializers[objectType].Value(objectType, bytes);
      }
    }

    /// <summary>
    /// Writes a surrogated value nested in another as its surrogate, with the surrogate's type name.
    /// </summary>
    private class SurrogateConverter : JsonConverter
    {
      private readonly Serializer _owner;

      public SurrogateConverter(Serializer owner)
      {
        _owner = owner;
      }

      public override bool CanRead => false;

      public override bool CanConvert(Type objectType)
      {
        return _owner.HasSurrogate(objectType);
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        serializer.Serialize(writer, _owner.ToSurrogate(value), typeof(object));
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// IPAddress (passed to the trace calls) has no constructor Json.NET can use; it travels as its text.
    /// </summary>
    private class IPAddressConverter : JsonConverter
    {
      public override bool CanConvert(Type objectType)
      {
        return typeof(IPAddress).IsAssignableFrom(objectType);
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        writer.WriteValue(value.ToString());
      }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
        var text = (string)reader.Value;
        return text == null ? null : IPAddress.Parse(text);
      }
    }
  }
}
