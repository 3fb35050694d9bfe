using UnityEngine;

/// <summary>
/// Audio player delegate implementation.
/// </summary>
internal class AudioPlayDelegateImpl
{
	/// <summary>
	/// Start the specified filePath.
	/// </summary>
	/// <param name="filePath">File path.</param>
	public void start(string filePath)
	{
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
