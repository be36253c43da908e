/*
 * Routes keyed messages to static subscribers. Subscribe_Enqueue records a handler under each key
 * in Subscribe_Poll and adds it once to the Monitor event. Broadcast walks Monitor's invocation
 * list in subscription order and calls only the handlers listed under the key, and any of them can
 * stop the rest through the ref flag. Subscribe_Dequeue reverses this and drops keys left with no
 * handlers.
 */
using System;
using System.Collections.Generic;

namespace System.Global
{
    public class Message
    {
        #region /// <summary> 消息中心区域

        #region /// <summary> 基础事件方法
        public delegate object MessageHandler(ref bool Break, string Key, object Value,object Parameter, object UserState);
        private static event MessageHandler Monitor;
        public static Delegate[] GetInvocationList()
        {
            // With no subscribers Monitor is null, and the list is empty.
            return Monitor == null ? new Delegate[0] : Monitor.GetInvocationList();
        }
        /// <summary> 广播消息
        /// 
        /// </summary>
        public static Dictionary<object, object> Broadcast(string Key, object Value, object Parameter, object UserState)
        {
            // Null, not an empty dictionary, means no handler is listed under the key; this
            // includes keys whose last handler was dequeued.
            if (!Subscribe_Poll.ContainsKey(Key))
            {
                return null;
            }
            Dictionary<object, object> _Result = new Dictionary<object, object>();
            if (Monitor != null)
            {
                object[] p = null;
                Delegate[] targets = Monitor.GetInvocationList();
                for (int i = 0; i < targets.Length; i++)
                {
                    if (Subscribe_Poll[Key].ContainsKey(targets[i]))
                    {
                        // A fresh array is built for each handler. DynamicInvoke writes the ref
                        // Break value back into p[0], which is how a handler's request to stop is
                        // read.
                        p = new object[] { false, Key, Value, Parameter, UserState };
                        // Results are keyed by the delegate. An exception thrown by a handler
                        // reaches the caller wrapped in TargetInvocationException and ends the
                        // broadcast.
                        _Result[targets[i]] = targets[i].DynamicInvoke(p);
                        if ((bool)p[0])
                        {
                            // Stops after the handler that set Break, whose result is already
                            // stored; later handlers are not called.
                            return _Result;
                        }
                    }
                }
            }
            return _Result;
        }
        #endregion /// <summary> 基础事件方法

        #region /// <summary> 注册消息区域
        /// <summary>
        /// Maps each key to the handlers listed under it; Enqueue stores null values and only the
        /// inner keys are used. Delegates compare by target and method, so a new delegate for the
        /// same method counts as the same handler.
        /// </summary>
        public static Dictionary<string, Dictionary<object, object>> Subscribe_Poll = new Dictionary<string, Dictionary<object, object>>(99);
        public static void Subscribe_Dequeue(MessageHandler Target, string[] Key)
        {
            for (int i = 0; i < Key.Length; i++)
            {
                if (Subscribe_Poll.ContainsKey(Key[i]))
                {
                    if (Subscribe_Poll[Key[i]].ContainsKey(Target))
                    {
                        Subscribe_Poll[Key[i]].Remove(Target);
                    }
                    if (Subscribe_Poll[Key[i]].Count == 0)
                    {
                        Subscribe_Poll.Remove(Key[i]);
                    }
                }
            }
            // The handler leaves Monitor only when no key lists it any more.
            if (!Subscribe_Contains(Target))
            {
                Monitor -= Target;
            }
        }
        /// <summary> 是否有任何键订阅了该事件
        /// 
        /// </summary>
        private static bool Subscribe_Contains(MessageHandler Target)
        {
            foreach (Dictionary<object, object> _Targets in Subscribe_Poll.Values)
            {
                if (_Targets.ContainsKey(Target))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary> 订阅事件
        /// 
        /// </summary>
        public static int Subscribe_Enqueue(MessageHandler Target, string[] Key)
        {
            if (Key == null || Key.Length == 0)
            {
                return 0;
            }
            int _Result = 0;
            bool _Subscribed = Subscribe_Contains(Target);
            Dictionary<object, object> _Temp = null;
            for (int i = 0; i < Key.Length; i++)
            {
                if (Subscribe_Poll.ContainsKey(Key[i]))
                {
                    _Temp = Subscribe_Poll[Key[i]];
                }
                else
                {
                    _Temp = new Dictionary<object, object>(9);
                    Subscribe_Poll.Add(Key[i], _Temp);
                }
                if (!_Temp.ContainsKey(Target))
                {
                    // Counts only keys newly gained: a handler already under A that is enqueued
                    // for A and B returns 1.
                    _Result++;
                    _Temp.Add(Target, null);
                }
            }
            _Temp = null;
            // Adds the handler to Monitor only when no key listed it before, so it is never in
            // Monitor twice.
            if (_Result > 0 && !_Subscribed)
            {
                Monitor += Target;
            }
            return _Result;
        }
        #endregion /// <summary> 注册消息

        #endregion /// <summary> 消息中心区域

    }
}
