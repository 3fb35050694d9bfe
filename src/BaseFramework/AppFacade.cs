/*
 * A shared facade keeps two registries: manager components, added once per name to the scene
 * object "GameManager" and found again by that name, and lists of views keyed by message name.
 * Views join and leave those lists through RegisterMessage and RemoveMessage. SendMessageCommand
 * wraps a name and a body in a Message and hands it to each view listed under that name, in the
 * order they registered. StartUp sends a "StartUp" message to a new StartUpCommand.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BaseFramework
{
    public interface IMessage
    {
        string Name { get; }
        object Body { get; }
    }

    public abstract class ControllerCommand
    {
        public abstract void Execute(IMessage message);
    }

    /// <summary>
    /// Holds the managers, which are components of the GameObject "GameManager", and the views
    /// registered for each message name.
    /// </summary>
    public class AppFacade
    {
        class Message : IMessage
        {
            public string Name { get; set; }
            public object Body { get; set; }
        }

        static AppFacade instance;
        /// <summary>
        /// Keyed by the name the caller passes, not by the component's type.
        /// </summary>
        readonly Dictionary<string, Component> managers = new Dictionary<string, Component>();
        readonly Dictionary<string, List<View>> views = new Dictionary<string, List<View>>();

        public static AppFacade Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new AppFacade();
                }
                return instance;
            }
        }

        public void StartUp()
        {
            new StartUpCommand().Execute(new Message { Name = "StartUp" });
        }

        public T AddManager<T>(string typeName) where T : Component
        {
            Component manager;
            // A second call with a name already used returns the stored component; the cast below
            // throws if it is of another type than T.
            if (!managers.TryGetValue(typeName, out manager))
            {
                // The component goes on the object named "GameManager", which must be found at
                // this point, or this line throws.
                manager = GameObject.Find("GameManager").AddComponent<T>();
                managers.Add(typeName, manager);
            }
            return (T)manager;
        }

        public T GetManager<T>(string typeName) where T : Component
        {
            Component manager;
            managers.TryGetValue(typeName, out manager);
            // Null both when the name is unknown and when the stored component is not a T.
            return manager as T;
        }

        public void RemoveAllManager()
        {
            foreach (Component manager in managers.Values)
            {
                Object.Destroy(manager);
            }
            managers.Clear();
        }

        public void RegisterMessage(View view, List<string> messages)
        {
            foreach (string name in messages)
            {
                if (!views.ContainsKey(name))
                {
                    views[name] = new List<View>();
                }
                // No duplicate check: a view registered twice for a name gets each of its messages
                // twice.
                views[name].Add(view);
            }
        }

        public void RemoveMessage(View view, List<string> messages)
        {
            foreach (string name in messages)
            {
                if (views.ContainsKey(name))
                {
                    // Removes one entry for the view; the list stays in the map even when it
                    // becomes empty.
                    views[name].Remove(view);
                }
            }
        }

        /// <summary>Hands the message to every view registered for its name.</summary>
        public void SendMessageCommand(string name, object body = null)
        {
            if (!views.ContainsKey(name))
            {
                return;
            }
            IMessage message = new Message { Name = name, Body = body };
            // Iterates over a copy, so a view may register or remove views while a message is
            // being delivered; a view removed during the loop still gets this message.
            foreach (View view in views[name].ToArray())
            {
                view.OnMessage(message);
            }
        }
    }
}
