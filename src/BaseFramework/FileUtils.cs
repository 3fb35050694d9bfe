namespace BaseFramework
{
    public class FileUtils
    {
        /// <summary>A bundle's file under Util.DataPath.</summary>
        public static string getPath(string abname)
        {
            return Util.DataPath + abname;
        }

        /// <summary>A Resources path without its extension, e.g. "ui/main.prefab" gives "ui/main".</summary>
        public static string getLocalPath(string fileName)
        {
            int dot = fileName.LastIndexOf('.');
            if (dot > fileName.LastIndexOf('/'))
            {
                return fileName.Substring(0, dot);
            }
            return fileName;
        }
    }
}
