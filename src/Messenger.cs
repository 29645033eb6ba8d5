/*
 * Broadcasts by name to callbacks taking zero, one or two arguments. Each Messenger class stores
 * into the MessengerTable of its own delegate type, so a name registered with Action<JToken> is
 * not reached by a no-argument Broadcast of that name. There is no removal: listeners stay for as
 * long as the tables live.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 消息广播：按消息名登记监听，广播时按登记顺序逐个调用
/// </summary>
public static class Messenger
{
    public static void AddListener(string name, Action callback) => MessengerTable<Action>.Add(name, callback);

    public static void Broadcast(string name)
    {
        foreach (var callback in MessengerTable<Action>.Get(name)) callback();
    }
}

public static class Messenger<T>
{
    public static void AddListener(string name, Action<T> callback) => MessengerTable<Action<T>>.Add(name, callback);

    public static void Broadcast(string name, T arg)
    {
        foreach (var callback in MessengerTable<Action<T>>.Get(name)) callback(arg);
    }
}

public static class Messenger<T, U>
{
    public static void AddListener(string name, Action<T, U> callback) => MessengerTable<Action<T, U>>.Add(name, callback);

    public static void Broadcast(string name, T arg1, U arg2)
    {
        foreach (var callback in MessengerTable<Action<T, U>>.Get(name)) callback(arg1, arg2);
    }
}

// 每种回调类型一张表；广播时取副本，广播中新加的监听下次才会收到
internal static class MessengerTable<TCallback>
{
    /// <summary>
    /// Static per closed generic type, so each callback type has its own dictionary.
    /// </summary>
    private static readonly Dictionary<string, List<TCallback>> Table = new Dictionary<string, List<TCallback>>();

    public static void Add(string name, TCallback callback)
    {
        if (!Table.TryGetValue(name, out var list)) Table[name] = list = new List<TCallback>();
        // The same callback added twice is kept twice and runs twice per broadcast.
        list.Add(callback);
    }

    public static TCallback[] Get(string name)
    {
        // An unregistered name gives an empty array, so broadcasting it does nothing.
        return Table.TryGetValue(name, out var list) ? list.ToArray() : Array.Empty<TCallback>();
    }
}
