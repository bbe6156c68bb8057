/*
 * Reads a signed license bundle and exposes its values as read-only properties. The outer text is
 * split into lines of key=value pairs held in a metadata table. Two of those entries carry a
 * Base64 payload and its signature. The payload is checked with RsaSignature.Verify, then split
 * into a second key=value table, and each property is filled from that table. The static factory
 * creates an instance and runs this parse in one call, and a number of properties compare the
 * parsed dates with the current UTC time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class MenuService
	{
		/// <summary>
		/// Both tables use ordinal case-insensitive keys, so every lookup through
		/// IncreaseConfig(string) and RebuildControl ignores case, and keys that differ only by
		/// case count as the same key.
		/// </summary>
		public MenuService()
		{
			_map = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );

			_metas = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
		}

		public DateTime Expiration
		{
			get { return _exp; }
			private set { _exp = value; }
		}

		public Version Version
		{
			get { return _ver; }
			private set { _ver = value; }
		}

		public string BuildVersion
		{
			get { return buildVersion; }
			private set { buildVersion = value; }
		}

		public string MachineSpecificID
		{
			get { return _machineId; }
			private set { _machineId = value; }
		}

		/// <summary>
		/// List of license products this local registration is authorized
		/// to use.
		/// </summary>
		public string[] Purchases
		{
			get { return _purchases; }
			private set { _purchases = value; }
		}

		public bool ValidSignature
		{
			get { return _sig; }
			private set { _sig = value; }
		}

		/// <summary>
		/// When was the license generated on the server, utc
		/// </summary>
		public DateTime RequestIssuedTime
		{
			get { return _start; }
			private set { _start = value; }
		}

		public DateTime MaintenanceExpiration
		{
			get { return _matl; }
			private set { _matl = value; }
		}

		public LicenseStatusMode Edition
		{
			get { return _mode; }
			private set { _mode = value; }
		}

		/// <summary>
		/// How many seats are on the license
		/// </summary>
		public int LicenseCount
		{
			get { return _seat; }
			private set { _seat = value; }
		}

		public bool KeyOK
		{
			get { return _keyOK; }
			private set { _keyOK = value; }
		}

		public string LicenseKey
		{
			get { return _lkey; }
			private set { _lkey = value; }
		}

		public string[] Groups
		{
			get { return _groups; }
			private set { _groups = value; }
		}

		public string Email
		{
			get { return (_email); }
			private set { _email = value; }
		}

		public string[] Flags
		{
			get { return _flag; }
			private set { _flag = value; }
		}

		public string Message
		{
			get { return _msg; }
			private set { _msg = value; }
		}

		public string MaintenanceMessage
		{
			get { return _maint; }
			private set { _maint = value; }
		}

		public Uri MaintenanceUrl
		{
			get { return _maintUrl; }
			private set { _maintUrl = value; }
		}

		/// <summary>
		/// If set, the original serialized string the bundle was read in from
		/// </summary>
		public string OriginalSerializedBundle
		{
			get { return _originalBundle; }
			private set { _originalBundle = value; }
		}

		public DateTime? StopDate
		{
			get { return _stop; }
			private set { _stop = value; }
		}

		public bool IsSubscription
		{
			get { return _sub; }
			private set { _sub = value; }
		}

		public DateTime SubRenew
		{
			get { return _renew; }
			private set { _renew = value; }
		}

		public DateTime SubTerm
		{
			get { return _term; }
			private set { _term = value; }
		}

		/// <summary>
		/// The status of the subscription for the license
		/// </summary>
		public SubscriptionStatus SubscriptionStatus
		{
			get { return _status; }
			private set { _status = value; }
		}

		public bool Overuse
		{
			get { return _overuse; }
			private set { _overuse = value; }
		}

		public string OveruseMessage
		{
			get { return _omsg; }
			private set { _omsg = value; }
		}

		public string OveruseOverride
		{
			get { return _overuseOverride; }
			private set { _overuseOverride = value; }
		}

		public bool CanOveruseOverride
		{
			get { return _canOveruseOverride; }
			private set { _canOveruseOverride = value; }
		}

		public string SessionID
		{
			get { return _session; }
			private set { _session = value; }
		}

		public float? SessionTimeoutMinutes
		{
			get { return _sessionTimeout; }
			private set { _sessionTimeout = value; }
		}

		public bool PrivacyMode
		{
			get { return _isPrivacy; }
			private set { _isPrivacy = value; }
		}

		/// <summary>
		/// True if this object was created from a fresh server response.
		/// </summary>
		public bool FreshFromServer
		{
			get { return _fresh; }
			private set { _fresh = value; }
		}

		/// <summary>
		/// Exports all KeyValuePairs that were read in the PublishReference routine back out as a single string.
		/// </summary>
		public string IncreaseConfig()
		{
			// Only the entries of the signed payload table are exported, not the outer metadata,
			// and values come out trimmed as they were stored. An empty table gives an empty
			// string.
			return string.Join(BuilderResolver.IncreaseConfig(2661), _map.Select(KeyValueToString).ToArray());
		}


		/// <summary>
		/// Resets the SessionID to its default value
		/// </summary>
		public void ResetSessionID()
		{
			// Sets the session to the same value that OveruseOverride gets when the bundle has no
			// override entry.
			SessionID = MethodEditor.managerMap;
		}

		public string IncreaseConfig(string key)
		{
			// Returns the empty string both for a missing key and for a key present with an empty
			// value, so the two cases can't be told apart here.
			if( _map.TryGetValue( key, out var val ) )
			{
				return val;
			}
			else
			{
				return string.Empty;
			}
		}

		public string RebuildControl(string k)
		{
			if(_metas.TryGetValue(k, out var val))
			{
				return val;
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Writes to the outer metadata table, which the next PublishReference call clears.
		/// </summary>
		public void RebuildControl(string key, string v)
		{
			_metas[key] = v;
		}
		
		public bool IsPastStopDate
		{
			get
			{
				// False whenever no stop date was parsed.
				return ( StopDate.HasValue && Activator.IncreaseConfig( StopDate.Value, DateTime.UtcNow ) );
			}
		}

		public bool IsSubTermExpired
		{
			get
			{
				return ( Activator.IncreaseConfig( SubTerm, DateTime.UtcNow ) );
			}
		}

		public bool CopyResource
		{
			get
			{
				// Active and Failed subscriptions are judged by SubTerm, and every other status,
				// including Cancelled and Terminated, by SubRenew.
				if( SubscriptionStatus == SubscriptionStatus.Active || SubscriptionStatus == SubscriptionStatus.Failed )
				{
					return ( Activator.IncreaseConfig( SubTerm, DateTime.UtcNow ) );
				}
				else
				{
					return ( Activator.IncreaseConfig( SubRenew, DateTime.UtcNow ) );
				}
			}
		}

		public bool EnableFunction
		{
			get
			{
				return ( Activator.IncreaseConfig( Expiration, DateTime.UtcNow ) );
			}
		}

		public bool CheckPlugin
		{
			get
			{
				// True when no maintenance message was read or it decoded to an empty string.
				return ( string.IsNullOrEmpty( MaintenanceMessage ) );
			}
		}

		/// <summary>
		/// Checks the maintenance expiration against the given time, converted to UTC if needed.
		/// </summary>
		public bool IncreaseConfig( DateTime baseTime )
		{
			DateTime utcBaseTime = baseTime;

			// Local and Unspecified kinds are both converted, and ToUniversalTime treats
			// Unspecified as local time.
			if( utcBaseTime.Kind != DateTimeKind.Utc )
				utcBaseTime = utcBaseTime.ToUniversalTime();

			return ( Activator.IncreaseConfig( MaintenanceExpiration, utcBaseTime ) );
		}
		
		// set the bundle
		public void PublishReference(string sourceSerializedBundle, string publicKey, bool fromServer )
		{
			// A null argument throws at the Replace calls below, so pass null through the static
			// factory, which turns it into an empty string. An empty bundle yields no entries, so
			// Flags ends up empty, Edition ends up Unknown and most properties keep their prior
			// values.
			OriginalSerializedBundle = sourceSerializedBundle;
			
			// Two sequences are replaced with the same text before the split on '\n', so the lines
			// are normalized before the split.
			string id = sourceSerializedBundle.Replace( BuilderResolver.IncreaseConfig(83627), BuilderResolver.IncreaseConfig(16125) );
			string ip = id.Replace( BuilderResolver.IncreaseConfig(83632), BuilderResolver.IncreaseConfig(16125) );
			string[] split = ip.Split('\n');

			string[] metas = split;
			
			// Clearing both tables makes a second call start fresh. Properties whose key is
			// missing from the new bundle keep their earlier values unless an else branch below
			// resets them.
			_metas.Clear();
			_map.Clear();
			
			foreach( string one in metas )
			{
				// Splitting into at most two parts keeps later '=' in the value. For example,
				// "a=b=c" gives key "a" and value "b=c", and a line without '=' is skipped.
				string[] parts = one.Split( new[] { '=' },  2 );

				if( parts.Length < 2 )
					continue;
					
				_metas[parts[0]] = parts[1];
			}
			
			if( _metas.ContainsKey(BuilderResolver.IncreaseConfig(105573)) && _metas.ContainsKey(BuilderResolver.IncreaseConfig(105580)) )
			{
				byte[] bundleBytes = Convert.FromBase64String( _metas[BuilderResolver.IncreaseConfig(105573)] );
				string bundle = Encoding.UTF8.GetString( bundleBytes );
				byte[] sig = Convert.FromBase64String( _metas[BuilderResolver.IncreaseConfig(105580)] );
				
				ValidSignature = RsaSignature.Verify( bundleBytes, sig, publicKey );
				
				var opt = StringSplitOptions.RemoveEmptyEntries;
				// Empty lines are dropped here, and values are trimmed but keys are not.
				string[] bundleRow = bundle.Split( new[] { '\n' }, opt );
				
				foreach( var pair in bundleRow )
				{
					string[] status = pair.Split( new[] { '=' }, 2 );
					
					if( status.Length < 1 )
						continue;
						
					// Add throws if the payload repeats a key, and keys that differ only by case
					// also count as repeats.
					_map.Add( status[0], ( status.Length > 1 ) ? status[1].Trim(  ) : string.Empty );
				}
			}
				
			// Must run before any ParseDate call, because it sets the time offset that ParseDate
			// applies.
			IncreaseConfig( _map );

			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105587), out string s) )
			{
				Expiration = ParseDate( s );
			}
			else
			{
				// When the key is missing and fromServer is true, Expiration becomes now plus 20
				// years. When it is missing and fromServer is false, Expiration is left as it was,
				// which is default(DateTime) on a fresh instance.
				if( fromServer == true )
					Expiration = DateTime.UtcNow.AddYears( 20 );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105594), out s ) )
			{
				BuildVersion = s;
				
				// new Version throws on a malformed version string, and that aborts the rest of
				// the parse.
				Version builtVersion = new Version( s );
				Version = new Version( builtVersion.Major, builtVersion.Minor, ( builtVersion.Revision > 0 ) ? builtVersion.Revision : 0, ( builtVersion.Build > 0 ) ? builtVersion.Build : 0 );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105601), out s ) )
			{
				MachineSpecificID = s;
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105608), out s ) )
			{
				Purchases = s.Split( ',' );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105627), out s ) )
			{
				RequestIssuedTime = ParseDate( s );
			}

			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105634), out s ) )
			{
				MaintenanceExpiration = ParseDate( s );
			}

			if( _map.TryGetValue( BuilderResolver.IncreaseConfig( 67649 ), out s ) )
			{
				SessionID = s;
			}

			if( _map.TryGetValue( BuilderResolver.IncreaseConfig( 105558 ), out s ) )
			{
				float t = 0.0f;

				// TryParse uses the current culture here. An unparsable value leaves
				// SessionTimeoutMinutes unchanged.
				if( float.TryParse( s, out t ) )
					SessionTimeoutMinutes = t;
			}
			
			Edition = LicenseStatusMode.Unknown;
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig( 74522 ), out s ) )
			{
				int e = 0;

				// The cast does not check the range, so any integer becomes an Edition value even
				// when it matches no named member.
				if( int.TryParse( s, out e ) )
					Edition = ( LicenseStatusMode ) e;
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105645), out s ) )
			{
				// int.Parse throws on a non-numeric value, unlike the TryParse calls above.
				LicenseCount = int.Parse( s );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105652), out s ) )
			{
				// Equals here is an ordinal, case-sensitive comparison, and IsSubscription is
				// decided the same way below.
				KeyOK = s.Equals( BuilderResolver.IncreaseConfig(10580) );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105663), out s ) )
			{
				LicenseKey = s;
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105670), out s ) )
			{
				// No trimming is done, so "a, b" gives "a" and " b". Purchases and Flags split the
				// same way.
				Groups = s.Split( ',' );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(102170), out s ) )
			{
				Email = s;
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105683), out s ) )
			{
				Flags = s.Split( ',' );
			}
			else
			{
				Flags = Array.Empty<string>();
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105694), out s ) )
			{
				Message = s.Replace( BuilderResolver.IncreaseConfig(105701), Environment.NewLine ).Replace( BuilderResolver.IncreaseConfig(105706), string.Empty );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105711), out s ) )
			{
				// Invalid Base64 throws FormatException, and so does each other Base64 field.
				MaintenanceMessage = Encoding.UTF8.GetString( Convert.FromBase64String( s ) );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105728), out s ) )
			{
				MaintenanceUrl = new Uri( Encoding.UTF8.GetString( Convert.FromBase64String( s ) ) );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105745), out s ) )
			{
				StopDate = ParseDate( s );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105754), out s ) )
			{
				Overuse = RegistrySerializer.IncreaseConfig( s, BuilderResolver.IncreaseConfig( 10580 ) );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105769), out s ) )
			{
				OveruseMessage = Encoding.UTF8.GetString( Convert.FromBase64String( s ) );
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105800), out s ) )
			{
				OveruseOverride = s;
				// An override entry that is present but empty still gives CanOveruseOverride
				// false.
				CanOveruseOverride = !( string.IsNullOrEmpty( s ) );
			}
			else
			{
				OveruseOverride = MethodEditor.managerMap;
				CanOveruseOverride = false;
			}
			
			if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105833), out s ) )
			{
				IsSubscription = s.Equals( BuilderResolver.IncreaseConfig(10580) );
			}
			else
			{
				IsSubscription = false;
			}
			
			if( IsSubscription )
			{
				if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105844), out s ) )
				{
					SubRenew = ParseDate( s );
				}
				
				if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105861), out s ) )
				{
					SubTerm = ParseDate( s );
				}
				
				// Terminated is the fallback when the status key is missing or matches none of the
				// three case-insensitive comparisons. When IsSubscription is false, the
				// subscription dates and status keep their prior values.
				SubscriptionStatus = SubscriptionStatus.Terminated;
				
				if( _map.TryGetValue( BuilderResolver.IncreaseConfig(105876), out s ) )
				{
					if( string.Equals( s, BuilderResolver.IncreaseConfig( 105895 ), StringComparison.OrdinalIgnoreCase ) )
					{
						SubscriptionStatus = SubscriptionStatus.Active;
					}
					else if( string.Equals( s, BuilderResolver.IncreaseConfig( 105908 ), StringComparison.OrdinalIgnoreCase ) )
					{
						SubscriptionStatus = SubscriptionStatus.Cancelled;
					}
					else if( string.Equals( s, BuilderResolver.IncreaseConfig( 105927 ), StringComparison.OrdinalIgnoreCase ) )
					{
						SubscriptionStatus =SubscriptionStatus.Failed;
					}
				}
			}
			
			// Contains compares case-sensitively. PrivacyMode is only ever set to true here and is
			// never cleared on a later parse.
			if( Flags.Contains(  BuilderResolver.IncreaseConfig( 105940 ) ) )
				PrivacyMode = true;
		}
		
		static public MenuService IncreaseConfig( string serialized, string publicKey, bool fromServer = false )
		{
			if( serialized == null )
				serialized = string.Empty;
			
			MenuService l = new MenuService(  );
			l.PublishReference( serialized, publicKey, fromServer );
			// FreshFromServer is set only by this factory, so a direct PublishReference call
			// leaves it unchanged.
			l.FreshFromServer = fromServer;
			
			return l;
		}

		public void IncreaseConfig(Dictionary<string, string> values)
		{
			// Resets the offset first, so a bundle with no usable offset entry leaves no offset
			// from an earlier parse. A value of "90", for example, gives an offset of 90 minutes.
			_timeOffset = TimeSpan.Zero;
			
			string u = string.Empty;
			int s = 0;
			
			if( values.TryGetValue( BuilderResolver.IncreaseConfig(105947), out u ) )
			{
				if( int.TryParse( u, out s ) )
				{
					_timeOffset = TimeSpan.FromMinutes( s );
				}
			}
		}
		
		public DateTime ParseDate(string s)
		{
			// ParseExact throws FormatException unless the text matches the expected format
			// exactly, independent of culture.
			var d = DateTime.ParseExact( s, BuilderResolver.IncreaseConfig(105954), CultureInfo.InvariantCulture );
				
			// The parsed date and the offset read from the bundle are combined here.
			d = DomainQueue.IncreaseConfig( d, _timeOffset );

			// Keeps the ticks and only labels the result as UTC, with no time-zone conversion.
			var t = new DateTime( d.Ticks, DateTimeKind.Utc );

			return t;
		}

		private static string KeyValueToString(KeyValuePair<string, string> pair)
		{
			return pair.Key + BuilderResolver.IncreaseConfig(78253) + pair.Value;
		}

		private DateTime _exp;

		private Version _ver;

		private string buildVersion;

		private string _machineId;

		private string[] _purchases;

		private bool _sig;

		private DateTime _start;

		private DateTime _matl;

		private LicenseStatusMode _mode;

		private int _seat;

		private bool _keyOK;

		private string _lkey;

		private string[] _groups;

		private string _email;

		private string[] _flag;

		private string _msg;

		private string _maint;

		private Uri _maintUrl;

		private string _originalBundle;

		private DateTime? _stop;

		private bool _sub;

		private DateTime _renew;

		private DateTime _term;

		private SubscriptionStatus _status;

		private bool _overuse;

		private string _omsg;

		private string _overuseOverride;

		private bool _canOveruseOverride;

		private string _session;

		private float? _sessionTimeout;

		private bool _isPrivacy;

		private bool _fresh;

		/// <summary>
		/// Minutes read from the bundle by IncreaseConfig(Dictionary) and applied by ParseDate to
		/// every date it parses.
		/// </summary>
		private TimeSpan _timeOffset;

		/// <summary>
		/// Key/value entries from the signed payload, rebuilt on each PublishReference call.
		/// </summary>
		private Dictionary<string, string> _map;

		/// <summary>
		/// Key/value lines of the outer bundle text, also writable through RebuildControl.
		/// </summary>
		private Dictionary<string, string> _metas;
	}
}
