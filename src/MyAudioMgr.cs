/*
 * Records microphone audio into a static clip, trims it to the recorded length, and reports the
 * result to the callback supplied by Init. It also plays WAV bytes or downloaded clips through the
 * SoundManager on the GameManager object. The recording entry points return early until Init has
 * stored the callback and set the file paths. StartRecording, StopRecording and CancelRecording
 * share clipRecord and the recording flag, so a stop acts only after a successful start. Two
 * helpers convert a clip to 16-bit PCM bytes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = System.Random;
using BaseFramework;
using System.Collections;
using UnityEngine.Networking;
using System.IO;
/// <summary>
/// Unity adds an AudioSource to any object that receives this component.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MyAudioMgr :MonoBehaviour
{
	public static MyAudioMgr mgr;
 
	public static bool isInit = false;

	private static Action<string,string> luaFun;

	public static string m_recordpath;
	public static string m_downloadpath;

	static int sUid = 0;

	public static AudioClip clipRecord;

	static AudioSource audioSource;

	// Started and not yet stopped or cancelled; a non-looping recording that ran its length still counts.
	static bool recording;

	void Start()
	{
		// mgr stays null until Unity runs Start on an instance of this component.
		mgr = this;
	}
 
	void Update()
	{
		if (!isInit)
			return;
	}

	void OnApplicationPause(bool isPause)
	{
		if (!isInit)
			return;
	}

    public static void OnUpdate()
    {
		if (!isInit)
			return;
	}

    #region 初始化
    /// <summary>
    /// 初始化录音功能
    /// </summary>
    /// <returns>总是返回true</returns>
    public static bool Init(Action<string, string> fun)
	{
		// The callback receives a method name and a status string. StopRecording reports "1" for a
		// usable clip and "2" for a failed one.
		luaFun = fun;
		isInit = true;
		InitFun();
		return true;
	}
	private static void InitFun()
    {
		// Both paths are under persistentDataPath. m_downloadpath is the location that
		// SynthesisDownload requests.
		m_downloadpath = Application.persistentDataPath + "/download.dat";
		m_recordpath = Application.persistentDataPath + "/recording.dat";
	}
 
    #endregion
 
    #region 开启录音
    public static void StartRecording()
	{
		if (!isInit)
			return;
		if (Microphone.devices.Length == 0)
        {
			Debug.Log("开始录制:没有麦克：:");
			return;
        }
 
		Debug.Log("开始录制");
		// Records from the default device without looping into a 30-second buffer at 16000 Hz,
		// which is 480000 samples per channel. recording is set only when a clip came back.
		clipRecord = Microphone.Start(null, false, 30, 16000);//设置最多只录30秒，采样率可选16k或8K
		recording = clipRecord != null;
	}
    #endregion
 
    #region 结束录音 
    public static void StopRecording()
	{
		if (!isInit)
			return;
		if (!recording)
			return;
		recording = false;

		// Read before Microphone.End, which resets the position; a recording that ran its length holds the whole clip.
		int position=Microphone.IsRecording(null) ? Microphone.GetPosition(null) : clipRecord.samples;//当前停止录制位置
		
		//获取当前录制数
		float[] samples = new float[clipRecord.samples * clipRecord.channels];
		// This copies the whole buffer, including the unrecorded tail after position.
		clipRecord.GetData (samples, 0);
		//定义实际录制数据的长度
		float[] samples2 = new float[position * clipRecord.channels];
		// Under 100 samples the microphone is stopped and Lua is told it failed.
		if (samples2.Length < 100) { Microphone.End(null); luaFun("StopRecording", 2 + ""); return; }
		// Only the first position times channels values are kept. For example, 2 seconds of mono
		// at 16000 Hz keeps 32000 samples.
		for (int i = 0; i < samples2.Length; i++)
		{
			samples2[i] = samples[i];
		}
		//录制长度
		clipRecord = AudioClip.Create(clipRecord.name, position, clipRecord.channels, clipRecord.frequency, false);
		clipRecord.SetData(samples2, 0);

		//停止录制
		Microphone.End(null);
	    Debug.Log("录制完成");
 
		// The clip is not null here, so this reports failure only when its length is zero.
		if (clipRecord != null&&clipRecord.length > 0)
		{
			luaFun("StopRecording", 1 + "");
		}
		else
		{
			luaFun("StopRecording", 2 + "");
		}

		return;

    }

	#endregion


	#region 取消录音
	/// <summary>
	/// Clears the flag and stops the microphone without touching clipRecord, so GetAudioData can
	/// still return an earlier recording.
	/// </summary>
	public static void CancelRecording()
	{
		if (!isInit)
			return;

		Debug.Log("取消录制");
		//停止录制
		recording = false;
		Microphone.End(null);
	}
	#endregion


	#region 获取语音音频数据
	/// <summary>
	/// Encodes the current clip as WAV through WavUtility, or returns null before any recording has
	/// been made.
	/// </summary>
	public static byte[] GetAudioData()
	{
        if (clipRecord != null)
        {
            return WavUtility.FromAudioClip(clipRecord);
        }
        return null;
	}
	#endregion

	#region 上传录制的语音文件
	public static void UploadRecordedFile()
	{
		if(!isInit)
			return;
	}

	/// <summary>
	/// Posts data as a multipart form field named "audio" and logs any error. The response body is
	/// not read, and the request is disposed either way.
	/// </summary>
	public IEnumerator Recognize(byte[] data)
	{
		string serverUrl = "语音听写http接口url";
		WWWForm wwwfrom = new WWWForm();
		wwwfrom.AddBinaryData("audio", data);
		UnityWebRequest www = UnityWebRequest.Post(serverUrl, wwwfrom);
		www.SetRequestHeader("Content-Type", "audio/pcm;rate=16000");
		yield return www.SendWebRequest();
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError(www.error);
		}
		www.Dispose();
	}

	#endregion

	/// <summary>
	/// Decodes data as WAV and plays it at the origin. It logs m_downloadpath but does not read
	/// that file. It requires a GameObject named GameManager carrying a SoundManager.
	/// </summary>
	public static void PlayRecording(byte[] data)
    {
		Debug.Log("PlayRecording:"+ m_downloadpath);
		AudioClip ac= WavUtility.ToAudioClip(data, 0, "wav");
		(GameObject.Find("GameManager").GetComponent(typeof(SoundManager)) as SoundManager).Play(ac, Vector3.zero, true);
	}

	/// <summary>
	/// A coroutine, so it must be started through StartCoroutine on an instance. It loads
	/// m_downloadpath as MPEG, plays the clip only when there was no error, and disposes the
	/// request in both cases.
	/// </summary>
	public IEnumerator SynthesisDownload()
	{
		var www_audio = UnityWebRequestMultimedia.GetAudioClip(m_downloadpath,AudioType.MPEG);

		yield return www_audio.SendWebRequest();//发送请求     
		if (string.IsNullOrEmpty(www_audio.error))
		{
			AudioClip ac = DownloadHandlerAudioClip.GetContent(www_audio);
			(GameObject.Find("GameManager").GetComponent(typeof(SoundManager)) as SoundManager).Play(ac, Vector3.zero, true);
		}
		www_audio.Dispose();
	}

	private static void OnDownloadCompleted(LoaderBytesVO loader)
	{
		Debug.Log(m_downloadpath);
		// Treats loader.data as the UnityWebRequest, which is what data holds when the
		// LoaderBytesVO was created with isLoadAll false.
		AudioClip ac =DownloadHandlerAudioClip.GetContent(loader.data as UnityWebRequest);
		(GameObject.Find("GameManager").GetComponent(typeof(SoundManager)) as SoundManager).Play(ac, Vector3.zero, true);
	}

	#region 下载录制的语音文件
	/// <summary>
	/// 下载录制的语音文件
	/// </summary>
	/// <param name="fileid">录制文件的fileId</param>
	/// <returns></returns>
	public static string DownloadRecordedFile(string fileid,string fliePath)
	{
		if (!isInit)
			return "";
		Debug.Log("DownloadRecordedFile:" + fileid);
		Debug.Log("fliePath:" + fliePath);

		// Returns the given path unchanged, or an empty string before Init.
		return fliePath;
	}
	#endregion

	#region 播放录制文件
	public static int PlayRecordedFile(string fliePath)
	{
		Debug.Log("PlayRecordedFile"+0);
		return 0;
	}
    #endregion

    #region 获取录制文件大小
    public static int GetFileSize(string fliePath)
    {

        return 0;
    }
    #endregion

    #region 获取语音文件时长
    public static int GetVoiceFileDuration(string fliePath)
    {
 

       return 0;
    }
    #endregion

    /// <summary>
    /// Scales each float by 32767, truncating toward zero, and writes the two bytes BitConverter
    /// produces in host order. For example, 0.5 becomes 16383, which is bytes FF 3F on a
    /// little-endian machine.
    /// </summary>
    public static byte[] AudioClipToByte(AudioClip clip)
	{
		// 获取AudioClip的PCM数据
		float[] samples = new float[clip.samples * clip.channels];
		clip.GetData(samples, 0);

		// 转换为16位PCM，并存储为byte数组
		int sampleRate = 32767; // 16位PCM的范围
		byte[] audioData = new byte[samples.Length * 2]; // 16位PCM数据，每个样本占2字节

		for (int i = 0; i < samples.Length; i++)
		{
			// 16位PCM: -32768 ~ 32767
			byte[] converted = BitConverter.GetBytes((short)(samples[i] * sampleRate));

			// 将16位PCM数据存入byte数组
			audioData[i * 2] = converted[0];
			audioData[i * 2 + 1] = converted[1];
		}
		return audioData;
	}

	/// <summary>
	/// Produces the same bytes as AudioClipToByte, but converts into a short array and copies it
	/// with a single Buffer.BlockCopy instead of allocating per sample.
	/// </summary>
	public static byte[] ConvertAudioClipToPCM16(AudioClip clip)
	{
		// 获取AudioClip的音频数据，矩阵数据，多声道
		float[] samples = new float[clip.samples * clip.channels];
		clip.GetData(samples, 0);

		// 将浮动点数据转为16位PCM格式
		short[] intData = new short[samples.Length];
		for (int i = 0; i < samples.Length; i++)
		{
			float sample = samples[i];
			intData[i] = (short)(sample * 32767);
		}
		// 创建字节数组
		byte[] bytesData = new byte[intData.Length * 2];
		// 将16位PCM数据复制到字节数组中
		Buffer.BlockCopy(intData, 0, bytesData, 0, bytesData.Length);
		return bytesData;
	}
}
