/*
 * Base component for views. A view subscribes to message names through AppFacade and receives them
 * in OnMessage.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BaseFramework
{
    /// <summary>A view receives, through OnMessage, the messages it registered for.</summary>
    public class View : MonoBehaviour
    {
        /// <summary>
        /// Registers the view that is passed in, which need not be this one.
        /// </summary>
        protected void RegisterMessage(View view, List<string> messages)
        {
            AppFacade.Instance.RegisterMessage(view, messages);
        }

        protected void RemoveMessage(View view, List<string> messages)
        {
            AppFacade.Instance.RemoveMessage(view, messages);
        }

        /// <summary>
        /// Ignores every message; subclasses override it to react.
        /// </summary>
        public virtual void OnMessage(IMessage message)
        {
        }
    }
}
