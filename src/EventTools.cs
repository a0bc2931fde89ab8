/*
 * Event helpers for a WPF-style application, centred on wrappers that run a handler through the
 * current Application's dispatcher when one exists and directly otherwise, so events raised on
 * worker threads can reach UI-bound handlers. The property-changed and collection-changed wrappers
 * both reuse the generic EventHandlerDispatched wrapper. SenderEvaluate narrows an event sender to
 * an expected type or instance. The nested argument classes carry a value, or an added or removed
 * object, and define equality so that two argument objects compare by what they carry.
 */
using System;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows;

namespace Usuals
{   
    /// <summary>
    /// Property change arguments that also carry the old and new values; both are set once in the
    /// constructor and are read-only to callers.
    /// </summary>
    public class PropertyChangedExtendedEventArgs<T> : PropertyChangedEventArgs
    {
        public PropertyChangedExtendedEventArgs(string _propertyName, T _oldValue, T _newValue) : base(_propertyName)
        {
            OldValue = _oldValue;
            NewValue = _newValue;            
        }

        public virtual T OldValue { get; private set; }
        public virtual T NewValue { get; private set; }
    }

    public static class EventTools
    {        
        /// <summary>
        /// Shared by every handler made by EventHandlerDispatched and never reset: once any call
        /// has run through the dispatcher, wrapped handlers stop calling the handler directly and
        /// rely on the dispatcher alone from then on.
        /// </summary>
        static bool mUseDispatcherOnly = false;
                
        /// <summary>
        /// Provides a property changed event handled through Dispatcher, if one available.
        /// Required to be able to raise events from non UI threads
        /// </summary>
        public static PropertyChangedEventHandler PropertyChangedEventHandlerDispatched(EventHandler<PropertyChangedEventArgs> _h)
        {
            // The generic wrapper's Invoke has the same sender and argument signature, so it can
            // be bound as a PropertyChangedEventHandler.
            return new PropertyChangedEventHandler(EventHandlerDispatched<PropertyChangedEventArgs>(_h).Invoke);
        }

        /// <summary>
        /// Provides a collection changed event handler through Dispatcher, if one available.
        /// Required to be able to raise events from non UI threads
        /// </summary>
        public static NotifyCollectionChangedEventHandler NotifyCollectionChangedEventHandlerDispatched(EventHandler<NotifyCollectionChangedEventArgs> _h)
        {
            return new NotifyCollectionChangedEventHandler(EventHandlerDispatched<NotifyCollectionChangedEventArgs>(_h).Invoke);
        }

        /// <summary>
        /// Common form for property changed and collection changed events, requiring the custom event to pass the same
        /// arguments as plain .NET types. Therefore you have to implement sender and arguments explicitly.
        /// [EXAMPLE]: OmodInitialized(this, new EventTools.AddedEventArgs<OMOD_TYPE>(Objekty));
        /// </summary>
        public static EventHandler<TEventArgs> EventHandlerDispatched<TEventArgs>(EventHandler<TEventArgs> _h) 
            where TEventArgs : EventArgs
        {
            // Dispatcher.Invoke runs the handler synchronously on the dispatcher thread and sets
            // the flag there, so the direct call below is skipped for that same event; without an
            // application the flag stays false and the handler runs on the raising thread.
            return (sender, e) =>
            {
                // marshal if the dispatcher exists first
                Application.Current?.Dispatcher?
                    .Invoke(() => { mUseDispatcherOnly = true; _h(sender, e); });

                // otherwise and if Dispatcher has not invoked form outside yet
                if (!mUseDispatcherOnly)
                    _h(sender, e);
            };
        }

        /// <summary>
        /// Returns the sender only when it is the very instance expected; with the class
        /// constraint, != compares references, so an equal but distinct object yields null.
        /// </summary>
        public static ExpectedType SenderEvaluate<ExpectedType>(object _sender, ExpectedType _expected_object) 
            where ExpectedType : class
        {
            var sender_object = _sender as ExpectedType;

            if (sender_object == null || sender_object != _expected_object)
            {
                return null;
            }

            return sender_object;
        }

        /// <summary>
        /// Returns the sender cast to the expected type, or null when it is null or of another
        /// type.
        /// </summary>
        public static ExpectedType SenderEvaluate<ExpectedType>(object _sender) where ExpectedType : class
        {
            var sender_object = _sender as ExpectedType;
            if (sender_object == null)
            {
                return null;
            }

            return sender_object;
        }

        #region Custom Event args classes
        public class ValueEventArgs<TValue> : EventArgs
            where TValue : struct
        {
            public ValueEventArgs(TValue _value)
            {
                Value = _value;
            }

            public TValue Value { get; private set; }

            #region Equals and GetHashCode implementation
            /// <summary>
            /// Two value arguments are equal when their values are equal; GetHashCode uses the same
            /// value, so equal arguments hash alike.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                ValueEventArgs<TValue> other = obj as ValueEventArgs<TValue>;
                if (other == null)
                {
                    return false;
                }

                return Value.Equals(other.Value);
            }

            public bool Equals(ValueEventArgs<TValue> p)
            {
                if (p == null)
                {
                    return false;
                }

                return Value.Equals(p.Value);
            }

            public override int GetHashCode()
            {
                return Value.GetHashCode();
            }            
            #endregion
        }

        public class AddedEventArgs<TClass> : EventArgs
            where TClass : class
        {
            public AddedEventArgs(TClass _objectAdded)
            {
                ObjectAdded = _objectAdded;
            }

            public TClass ObjectAdded { get; private set; }

            #region Equals and GetHashCode implementation
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                var other = obj as AddedEventArgs<TClass>;
                if (other == null)
                {
                    return false;
                }

                // Equality is by identity of the added object, so two arguments wrapping equal but
                // distinct objects differ, while two wrapping null are equal.
                return ReferenceEquals(ObjectAdded, other.ObjectAdded);
            }

            public bool Equals(AddedEventArgs<TClass> p)
            {
                if (p == null)
                {
                    return false;
                }

                return ReferenceEquals(ObjectAdded, p.ObjectAdded);
            }

            public override int GetHashCode()
            {
                // Equal arguments share one object, so they hash alike; hashing needs a non-null
                // ObjectAdded.
                return ObjectAdded.GetHashCode();
            }
            #endregion

        }

        public class RemovedEventArgs<TClass> : EventArgs
            where TClass : class
        {
            public RemovedEventArgs(TClass _object_removed)
            {
                ObjectRemoved = _object_removed;
            }

            public TClass ObjectRemoved { get; private set; }

            #region Equals and GetHashCode implementation
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                var other = obj as RemovedEventArgs<TClass>;
                if (other == null)
                {
                    return false;
                }

                // Same identity rule as AddedEventArgs: equal only when both wrap the same removed
                // object.
                return ReferenceEquals(ObjectRemoved, other.ObjectRemoved);
            }

            public bool Equals(RemovedEventArgs<TClass> p)
            {
                if (p == null)
                {
                    return false;
                }

                return ReferenceEquals(ObjectRemoved, p.ObjectRemoved);
            }

            public override int GetHashCode()
            {
                return ObjectRemoved.GetHashCode();
            }
            #endregion

        }
        #endregion
    }
}
