/*
 * Json.NET wrappers: decode serializes an object to a JSON string and encode deserializes a string
 * into the given type. Both swallow any exception and return null, so a null from encode can mean
 * failure or a JSON null.
 */
using Newtonsoft.Json;

public class JsonUtil
{
	/// <summary>
    /// object转为string
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static string decode(object obj)
    {
        try
        {
            string toString = JsonConvert.SerializeObject(obj);
            return toString;
        }
        catch (System.Exception e)
        {
        }

        return null;
    }

    /// <summary>
    /// string转为object
    /// </summary>
    /// <param name="jsonSt"></param>
    /// <param name="t"></param>
    /// <returns></returns>
    public static object encode(string jsonSt,System.Type t)
    {
        try
        {
            object toObj = JsonConvert.DeserializeObject(jsonSt,t);
            return toObj;
        }
        catch (System.Exception e)
        {
        }

        return null;
    }
    
	
}
