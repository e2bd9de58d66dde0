using System.Collections.Generic;

/// <summary>
/// Synchronous C# event bus. Fire calls, in the order they were added, every handler that a live
/// scope listens with for the event; an explicit object[] is passed on as the args array itself.
/// Handlers added during a Fire wait for the next Fire, handlers removed during it are skipped.
/// </summary>
public static class Eventer
{
    private class Entry
    {
        public Scope scope;
        public CALLBACK callback;
    }

    private static readonly Dictionary<string, List<Entry>> listeners = new Dictionary<string, List<Entry>>();

    public static void Fire(string name, params object[] args)
    {
        List<Entry> list;
        if (name == null || !listeners.TryGetValue(name, out list))
        {
            return;
        }
        foreach (Entry entry in list.ToArray())
        {
            if (entry.scope == null)
            {
                continue;
            }
            // A destroyed owner (Unity null) no longer hears events; its scope is dropped.
            if (entry.scope.owner == null)
            {
                entry.scope.ClearEvent();
                continue;
            }
            entry.callback(args);
        }
    }

    /// <summary>
    /// The listeners of one owner, dropped together by ClearEvent.
    /// </summary>
    public class Scope
    {
        internal readonly UnityEngine.Object owner;
        private readonly List<KeyValuePair<string, Entry>> entries = new List<KeyValuePair<string, Entry>>();

        public Scope(UnityEngine.Object owner)
        {
            this.owner = owner;
        }

        public void Listen(string name, CALLBACK callback)
        {
            if (name == null || callback == null)
            {
                return;
            }
            List<Entry> list;
            if (!listeners.TryGetValue(name, out list))
            {
                list = new List<Entry>();
                listeners.Add(name, list);
            }
            Entry entry = new Entry { scope = this, callback = callback };
            list.Add(entry);
            entries.Add(new KeyValuePair<string, Entry>(name, entry));
        }

        public void ClearEvent()
        {
            foreach (KeyValuePair<string, Entry> pair in entries)
            {
                pair.Value.scope = null;
                listeners[pair.Key].Remove(pair.Value);
            }
            entries.Clear();
        }
    }
}
