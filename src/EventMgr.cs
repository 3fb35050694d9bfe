/*
 * Routes named events through one shared static FairyGUI EventDispatcher, so any code can
 * broadcast a type string with optional data to every callback registered for that type.
 */
using FairyGUI;

public class EventMgr{

    static private EventDispatcher eventDispatcher = new EventDispatcher();


	public static void DispatchEvent(string name, object data = null)
	{
        EventContext eventContext = new EventContext();
        eventContext.type = name;
        eventContext.data = data;
        eventDispatcher.DispatchEvent(eventContext);
	}

	public static void AddEventListener(string name, EventCallback1 callback)
	{
		eventDispatcher.AddEventListener(name, callback);
	}


}
