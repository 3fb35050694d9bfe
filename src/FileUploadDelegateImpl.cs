using UnityEngine;

/// <summary>
/// File upload delegate implementation.
/// </summary>
internal class FileUploadDelegateImpl
{

    /// <summary>
    /// Start upload.
    /// </summary>
    /// <param name="filePath">File path.</param>
    public void start(string filePath)
    {
    }


    /// <summary>
    /// Inner handler impl.
    /// </summary>
    /// <param name="code">Code.</param>
    /// <param name="filePath">CallbackFilePath.</param>
    /// <param name="fileId">File Id.</param>
    private void innerHandlerImpl(int code, string filePath, string fileId)
    {
    }
}
