/*
 * A host model that inherits all its state from BasicHost. An implicit conversion from EditorScope
 * builds one by copying AliasName, HostID, IPAddress and HostName.
 */
namespace IxdaRex {
    
    
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class DriveCollection : Seldevel.Model.BasicHost, Seldevel.Model.IHost {
        
        public DriveCollection() {
        }
        
        public static implicit operator DriveCollection(EditorScope host) {
            return new DriveCollection {
                        AliasName = host.AliasName,
                        HostID = host.HostID,
                        IPAddress = host.IPAddress,
                        HostName = host.HostName,
                    };
        }
        
        public static implicit operator EditorScope(DriveCollection license) {
            return null;
        }
    }
}
