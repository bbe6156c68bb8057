/*
 * Scans the entry assembly's exported types for contract interfaces, construct classes and
 * surrogate-marked types, and builds one Serializer per contract version. Init creates the single
 * Instance for one construct side, and its constructor registers types and adds that helper to its
 * own Helpers map. Each version's type list is padded with the newest version of every contract
 * name whose newest version is older. GetSerializer then returns the serializer for a negotiated
 * API version.
 */
using Remoting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Remoting
{
  /// <summary>
  /// Contains the central tool needed to create contract servers or clients.
  /// </summary>
  public class ContractHelper
  {
    /// <summary>
    /// An instance field, so each helper's map holds only the entry its own constructor adds.
    /// </summary>
    public Dictionary<ConstructType, ContractHelper> Helpers = new Dictionary<ConstructType, ContractHelper>();

    /// <summary>
    /// Keyed by version and type name joined with an underscore, e.g. "2_IFoo"; scanning keeps the
    /// first type per key, while ForceAddType overwrites.
    /// </summary>
    private Dictionary<string, Type> _registerdTypes;

    private Dictionary<int, VersionInfo> _versions;

    /// <summary>
    /// Key is super type, value is sub type.
    /// </summary>
    private Dictionary<Type, Type> _subTypes;

    private ContractHelper(ConstructType constructType)
    {
      RegisterTypes(constructType);
      Helpers.Add(constructType, this);
    }

    public static ContractHelper Instance { get; private set; }

    /// <summary>
    /// Falls back to an empty array when an assembly's types cannot be loaded.
    /// </summary>
    private Type[] TryGetTypes(Assembly assembly)
    {
      try
      {
        return assembly.GetTypes();
      }
      catch
      {
        return new Type[] { };
      }
    }

    /// <summary>
    /// Replaces any earlier Instance; the new helper serves only the given construct side.
    /// </summary>
    public static void Init(ConstructType constructType)
    {
      Instance = new ContractHelper(constructType);
    }

    private void RegisterTypes(ConstructType constructType)
    {
      _subTypes = new Dictionary<Type, Type>();

      // key is Version
      _versions = new Dictionary<int, VersionInfo>();
      _registerdTypes = new Dictionary<string, Type>();

      var interfaceDupCheck = new Dictionary<string, InterfaceVersion>();
      var allAssemblies = new List<Assembly>();
      var allTypes = new List<Type>();

      // Only the entry assembly's exported types are scanned; the name check and the catch skip
      // assemblies that cannot be inspected.
      foreach (var assembly in new Assembly[] { Assembly.GetEntryAssembly() })
      {
        try
        {
          if (assembly.GetName().Name == "Microsoft.GeneratedCode") continue;

          allAssemblies.Add(assembly);
          allTypes.AddRange(assembly.GetExportedTypes());
        }
        catch
        {
        }
      }

      var theServiceTypes = allTypes.Where(t => t.GetTypeInfo().IsDefined(typeof(Contract), false)).ToList();
      var superTypes = allTypes.Where(t => t.GetTypeInfo().IsDefined(typeof(ConstructClass), false)).ToList();
      var surrogatedTypes = allTypes.Where(t => t.GetTypeInfo().IsDefined(typeof(HasSurrogateType), false)).ToList();


      // Maps each contract to the class implementing it for this side or for All; a second
      // implementing class for the same contract makes Add throw.
      foreach (var type in superTypes)
      {
        var constructClass = type.GetTypeInfo().GetCustomAttribute<ConstructClass>();

        if (constructClass.ConstructType == constructType || constructClass.ConstructType == ConstructType.All)
        {
          foreach (var serviceType in theServiceTypes)
          {
            if (serviceType.IsAssignableFrom(type))
            {
              _subTypes.Add(serviceType, type);
            }
          }
        }
      }

      foreach (var type in theServiceTypes)
      {
        var attrib = type.GetTypeInfo().GetCustomAttribute<Contract>();

        if (attrib != null)
        {
          var key = attrib.Version + "_" + type.Name;

          if (!_registerdTypes.ContainsKey(key))
          {
            _registerdTypes.Add(key, type);
          }

          VersionInfo versionInfo = null;
          if (!_versions.TryGetValue(attrib.Version, out versionInfo))
          {
            versionInfo = new VersionInfo();
            versionInfo.Version = attrib.Version;
            _versions.Add(attrib.Version, versionInfo);
          }

          versionInfo.Types.Add(type);

          // Keeps the highest version seen for each contract name, used by the padding step below.
          if (interfaceDupCheck.ContainsKey(type.Name))
          {
            var previous = interfaceDupCheck[type.Name].Version;

            if (previous < attrib.Version)
            {
              // replace so highest will determine subscription order
              interfaceDupCheck[type.Name] = new InterfaceVersion(type, attrib.Version);
            }
          }
          else
          {
            interfaceDupCheck.Add(type.Name, new InterfaceVersion(type, attrib.Version));
          }
        }
      }


      // Example: with IFoo at versions 1 and 2 and IBar only at 1, version 1 gains nothing, while
      // version 2 gains IBar v1, giving it IFoo v2 and IBar v1.
      foreach (var kvp in _versions)
      {
        var versionInfo = kvp.Value;

        // Make sure they are all included here        
        foreach (var type in interfaceDupCheck)
        {
          if (type.Value.Version < versionInfo.Version)
          {
            versionInfo.Types.Add(type.Value.Type);
          }
        }

        versionInfo.Serializer = new Serializer(versionInfo, _subTypes, _registerdTypes, surrogatedTypes);
      }

    }

    public Serializer GetSerializer(int version)
    {
      VersionInfo versionInfo = null;

      // An unknown version is tolerated only when nothing was registered; then a serializer over
      // the registered types is built on each call, without subtype or surrogate information.
      if (!_versions.TryGetValue(version, out versionInfo))
      {
        if (_versions.Count == 0)
        {
          // There are no versions probably because this type is in multiple assemblies or under a different assembly than it is being tranferred to. 
          // So the the pickel type will have different versions. 
          // Server the type of of the version at "zero" which would include "all" of the types.
          versionInfo = new VersionInfo();
          versionInfo.Version = version;
          versionInfo.Serializer = new Serializer(versionInfo, null, _registerdTypes, null);
        }
        else
          throw new Exception("Serializer not found for API Version: " + version);
      }

      return versionInfo.Serializer;
    }

    /// <summary>
    /// Registers or replaces a contract type after the scan under its version key; it is not added
    /// to any version's type list.
    /// </summary>
    public void ForceAddType(Type type)
    {
      var attrib = type.GetTypeInfo().GetCustomAttribute<Contract>();

      if (attrib != null)
      {
        var key = attrib.Version + "_" + type.Name;

        if (!_registerdTypes.ContainsKey(key))
        {
          _registerdTypes.Add(key, type);
        }
        else
        {
          _registerdTypes[key] = type;
        }
      }
    }
  }

}
