// Stand-in for the SocketIO asset (SocketIOComponent, SocketIOEvent) and the JSONObject asset:
// a socket joined to the in-process game server (GameServer.cs) named by its url.
using System;
using System.Collections.Generic;
using UnityEngine;

public class JSONObject
{
    string json;
    /// <summary>
    /// Keeps the text unparsed, and ToString returns it exactly as given, whereas the JSONObject
    /// asset parses it into fields.
    /// </summary>
    public JSONObject(string json) { this.json = json; }
    public override string ToString() { return json; }
}

namespace SocketIO
{
    public class SocketIOEvent
    {
        public string name;
        public JSONObject data;
        public SocketIOEvent(string name, JSONObject data) { this.name = name; this.data = data; }
    }

    /// <summary>Connects by itself on Start; the server's messages arrive as "message" events in Update.</summary>
    public class SocketIOComponent : MonoBehaviour
    {
        public string url;
        public string sid;
        Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
        Queue<SocketIOEvent> inbox = new Queue<SocketIOEvent>();

        public bool IsConnected { get { return sid != null; } }

        void Start() { Connect(); }

        void Update()
        {
            while (inbox.Count > 0)
            {
                SocketIOEvent e = inbox.Dequeue();
                List<Action<SocketIOEvent>> list;
                if (handlers.TryGetValue(e.name, out list))
                    foreach (var handler in list.ToArray()) handler(e);
            }
        }

        public void Connect()
        {
            if (IsConnected) return;
            sid = Guid.NewGuid().ToString("N");
            GameServer.Get(url).Join(Deliver);
            inbox.Enqueue(new SocketIOEvent("open", null));
        }

        bool Deliver(string json)
        {
            if (destroyed) return false;
            inbox.Enqueue(new SocketIOEvent("message", new JSONObject(json)));
            return true;
        }

        public void On(string ev, Action<SocketIOEvent> callback)
        {
            if (!handlers.ContainsKey(ev)) handlers[ev] = new List<Action<SocketIOEvent>>();
            handlers[ev].Add(callback);
        }

        public void Emit(string ev) { Emit(ev, null); }
        public void Emit(string ev, JSONObject data)
        {
            if (IsConnected) GameServer.Get(url).Receive(Deliver, ev, data == null ? null : data.ToString());
        }
    }
}
