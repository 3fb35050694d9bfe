using UnityEngine;

/// <summary>
/// Audio recorder delegate implementation.
/// </summary>
internal class AudioRecordDelegateImpl
{
   private static int sUid = 0;
   
   /// <summary>
   /// Start AudioRecorder.
   /// </summary>
   public void start()
   {
       // sUid goes up on each call, so file names do not repeat while the app runs. It starts
       // again at 0 after a restart.
       string fileName = string.Format("/{0}.silk", sUid ++); 
       string filePath = Application.persistentDataPath + fileName;
   }
   
   /// <summary>
   /// Inner handler impl.
   /// </summary>
   /// <param name="code">Code.</param>
   /// <param name="filePath">File path.</param>
   private void innerHandlerImpl(int code, string filePath)
   {
   }
}
