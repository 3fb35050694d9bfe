/*
 * Plain data holder pairing a bundle name with its vData and size strings, all kept as text.
 */
using UnityEngine;


public class FileVdataInfo
{
    public string bundleName;
    public string vData;
    public string size;
}
