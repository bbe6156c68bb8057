/*
 * Base for remotable objects. It owns a map of local event handlers and a concurrent table of
 * pending request waits keyed by message ID, which subclasses fill when they send a request and
 * complete when the answer arrives. Dispose clears the handlers and cancels the waits that are
 * still open. InjectEventHandlers routes every event declared on the object's interfaces to one
 * callback.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Remoting
    {
    public abstract class RemotableBase : IDisposable
        {
        protected EventCallbackMap _eventHandlers;
        /// <summary>
        /// Keyed by message ID. An entry is added before its request is sent, and it is completed
        /// when the matching response arrives or cancelled by Dispose.
        /// </summary>
        protected ConcurrentDictionary<int, WaitableMessageBase> _waitableMessages;

        public string ContractID { get; set; }

        // for encoding/decoding exceptions at the app level
        public static FormatExceptionToJSON ServerExceptionFormatter { get; set; }
        public static FormatJsonToException ServerExceptionUnformatter { get; set; }

        public RemotableBase ()
            {
            _eventHandlers = new EventCallbackMap();
            _waitableMessages = new ConcurrentDictionary<int, WaitableMessageBase>();
            }

        public string GetMemberName([CallerMemberName] string memberName = null)
            {
            return memberName;
            }

        /// <summary>
        /// Returns the name of the method called in the expression, so () =&gt; Add(1, 2) yields
        /// "Add". Any body that is not a method call makes the cast throw InvalidCastException.
        /// </summary>
        public string GetMemberName<T>(Expression<Func<T>> call)
            {
            return ((MethodCallExpression)call.Body).Method.Name;
            }

        public bool IsDisposed { get; private set; }

        public virtual void Dispose ()
            {
            if (IsDisposed)
                return;
            IsDisposed = true;
            _eventHandlers.Clear();

            // cancel every outstanding waitable message that has not completed yet
            foreach (var kvp in _waitableMessages.ToArray())
                {
                WaitableMessageBase waitable;
                // The snapshot may be stale, so each entry is looked up again. Completed waits are
                // left alone, and no entries are removed.
                if (_waitableMessages.TryGetValue(kvp.Key, out waitable))
                    if (!waitable.IsComplete)
                        {
                        waitable.SetCancelled();
                        }
                }
            }

        protected void InjectEventHandlers (EventCallbackHandler eventCallback)
            {
            // inject event handlers
            var eventInfos = GetType().GetInterfaces().SelectMany(t => t.GetEvents()).ToArray();
            foreach (var eventInfo in eventInfos)
                {
                // Builds one new ParameterExpression for each parameter of the event delegate's
                // Invoke method, for example two for a (sender, args) handler.
                var param = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters().Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
                //note:  Expression.Parameter must be different for each auto-generated handler

                var feh = new EventCallbackHelper(eventInfo.Name, eventCallback);
                // Takes the first helper method whose name starts with Args and whose parameter
                // count equals the delegate's, so only the arities that such methods cover are
                // supported.
                var mi = feh.GetType().GetMethods().FirstOrDefault(mi1 => mi1.Name.StartsWith("Args", StringComparison.Ordinal) && (mi1.GetParameters().Length == param.Length));
                if (mi == null)
                    throw new Exception("Add a delegate that supports " + param.Length + " parameters!");
                // Compiles a handler of the event's own delegate type. It boxes each argument to
                // object and calls the chosen method on a helper bound to this event's name and
                // the callback.
                var handler = Expression.Lambda(eventInfo.EventHandlerType, Expression.Call(Expression.Constant(feh), mi, param.Select(p => Expression.Convert(p, typeof(object)))), param).Compile();

                eventInfo.AddEventHandler(this, handler);
                }
            }
        }
    }
