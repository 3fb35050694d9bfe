using UnityEngine;

/// <summary>
/// Convert text delegate implementation.
/// </summary>
internal class ConvertTextDelegateImpl
{	
	/// <summary>
	/// Start the specified fileId and language.
	/// </summary>
	/// <param name="fileId">File identifier.</param>
	/// <param name="language">Language.</param>
	public void start(string fileId, string language)
	{
	}
	
	/// <summary>
	/// Inner handler impl.
	/// </summary>
	/// <param name="code">Code.</param>
	/// <param name="fileid">File identifier.</param>
	/// <param name="result">Result.</param>
	private void innerHandlerImpl(int code, string fileid, string result)
	{
	}
}
