using UnityEngine;

/// <summary>
/// File download delegate implementation.
/// </summary>
internal class FileDownloadDelegateImpl
{

    /// <summary>
    /// Start the specified fileId and filePath.
    /// </summary>
    /// <param name="fileId">File identifier.</param>
    /// <param name="filePath">File path.</param>
    public void start(string fileId, string filePath)
    {
    }


    /// <summary>
    /// Inner handler impl.
    /// </summary>
    /// <param name="code">Code.</param>
    /// <param name="filePath">File path.</param>
    /// <param name="fileId">File Id.</param>
    private void innerHandlerImpl(int code, string filePath, string fileId)
    {
    }
}
