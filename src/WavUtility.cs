/*
 * Writes an AudioClip as a 44-byte RIFF header followed by 16-bit samples, and reads such bytes
 * back into a new clip. Reading takes the channel count and rate from fixed header offsets and
 * then walks the chunks until it reaches "data".
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>16-bit PCM WAV files to and from AudioClips.</summary>
public class WavUtility
{
    public static byte[] FromAudioClip(AudioClip clip)
    {
        float[] samples = new float[clip.samples * clip.channels];
        clip.GetData(samples, 0);
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        // Two bytes per interleaved sample.
        int dataSize = samples.Length * 2;
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        // The RIFF size counts everything after this field: 4 for "WAVE", 24 for the fmt chunk and
        // 8 for the data header, which makes 36, plus the sample bytes.
        writer.Write(36 + dataSize);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)clip.channels);
        writer.Write(clip.frequency);
        // Byte rate: 44100 Hz in stereo gives 44100 * 2 * 2 = 176400.
        writer.Write(clip.frequency * clip.channels * 2);
        writer.Write((short)(clip.channels * 2));
        writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(dataSize);
        foreach (float sample in samples)
        {
            // Values beyond ±1 are clamped to ±32767. Others are scaled and truncated, so 0.5
            // becomes 16383.
            writer.Write((short)(Mathf.Abs(sample) > 1 ? Math.Sign(sample) * 32767 : sample * 32767));
        }
        return stream.ToArray();
    }

    /// <summary>Reads a 16-bit PCM WAV; offsetSamples skips that many samples of its data.</summary>
    public static AudioClip ToAudioClip(byte[] fileBytes, int offsetSamples, string name)
    {
        // Fixed offsets, which assume the fmt chunk starts right after the 12-byte RIFF header.
        int channels = BitConverter.ToInt16(fileBytes, 22);
        int frequency = BitConverter.ToInt32(fileBytes, 24);
        int pos = 12;
        while (Encoding.ASCII.GetString(fileBytes, pos, 4) != "data")
        {
            // Skips a chunk's 8-byte header plus its declared size.
            pos += 8 + BitConverter.ToInt32(fileBytes, pos + 4);
        }
        int dataSize = BitConverter.ToInt32(fileBytes, pos + 4);
        int start = pos + 8 + offsetSamples * channels * 2;
        // Sample values left after skipping offsetSamples frames. For example, 1000 data bytes in
        // stereo with offset 100 give (1000 - 400) / 2 = 300.
        int count = Math.Max(0, (dataSize - offsetSamples * channels * 2) / 2);
        float[] data = new float[count];
        for (int i = 0; i < count; i++)
        {
            // Dividing by 32768 maps -32768 to exactly -1.
            data[i] = BitConverter.ToInt16(fileBytes, start + i * 2) / 32768f;
        }
        // The clip's length is given in frames per channel, hence count / channels.
        AudioClip clip = AudioClip.Create(name, count / channels, channels, frequency, false);
        clip.SetData(data, 0);
        return clip;
    }
}
