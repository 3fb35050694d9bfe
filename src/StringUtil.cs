/*
 * Thin wrappers: sub is Substring, subInt parses that slice with int.Parse, and InitStringS
 * returns an array of nulls. Bad ranges or non-numeric text throw.
 */
using UnityEngine;

public class StringUtil
{
    public static string sub(string v, int startIndex, int length)
    {
        return v.Substring(startIndex, length);
    }


    public static int subInt(string v, int startIndex, int length)
    {
       return int.Parse(StringUtil.sub(v,startIndex,length));
    }

    public static string[] InitStringS(int size) {
        return new string[size];
    }
}
