using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Remoting
{
  /// <summary>
  /// The clients subscribed to one event of a service.
  /// </summary>
  public class ClientSubscriptions
  {
    private readonly ConcurrentDictionary<int, Subscriber> _subscribers = new ConcurrentDictionary<int, Subscriber>();

    /// <param name="eventName">The event; the service keeps the map from names to subscriptions.</param>
    public ClientSubscriptions(string eventName)
    {
    }

    public void Add(int clientID)
    {
      _subscribers.TryAdd(clientID, new Subscriber(clientID));
    }

    public void Remove(int clientID)
    {
      _subscribers.TryRemove(clientID, out _);
    }

    /// <summary>
    /// The subscribers to send an event with these arguments to: every client subscribed now.
    /// </summary>
    public List<Subscriber> GetInvokeList(object[] args)
    {
      return _subscribers.Values.ToList();
    }

    public class Subscriber
    {
      public Subscriber(int clientID)
      {
        ClientID = clientID;
      }

      public int ClientID { get; }
    }
  }
}
