/*
 * Writes 16-bit PCM audio as a WAV file. WriteHeader emits the 44-byte RIFF header: the RIFF tag
 * and size, the WAVE tag, a 16-byte fmt chunk, and the data chunk tag and size. WriteWavFile
 * creates or overwrites the file, writes a mono header sized from dataLength, and then copies that
 * many raw bytes after it.
 */
using UnityEngine;
using System.IO;
using System;
using System.Text;

public class WavWriter {
	/// <summary>
	/// Two bytes per sample, matching the 16 bits per sample written in the header.
	/// </summary>
	public const int BYTES_PER_SAMPLE = 2;
	
	public WavWriter()
	{
		
	}
	
	public static void WriteHeader(Stream targetStream, int totalSamplesToWrite, int channelCount, int sampleRate)
	{
		{
			// Write audio header
			Stream writeStream = targetStream;
			int bytesPerSample = BYTES_PER_SAMPLE;
			int numChannels = channelCount;
			
			byte[] temp = Encoding.UTF8.GetBytes("RIFF");
			writeStream.Write(temp, 0, 4);
			// totalSamplesToWrite is used as the data byte count of one channel here, so the RIFF
			// size is the data chunk's size plus the 36 header bytes that follow this field.
			byte[] recordSizeBytes = BitConverter.GetBytes(totalSamplesToWrite * numChannels + 36);
			writeStream.Write(recordSizeBytes, 0, 4);
			byte[] strWave = Encoding.UTF8.GetBytes("WAVE");
			writeStream.Write(strWave, 0, 4);
			byte[] strFmt = Encoding.UTF8.GetBytes("fmt ");
			writeStream.Write(strFmt, 0, 4);
			byte[] subChunkSize = BitConverter.GetBytes(16);
			writeStream.Write(subChunkSize, 0, 4);
			// Format code 1 marks uncompressed PCM, and 16 is the fmt chunk size for PCM.
			byte[] audioFormat = BitConverter.GetBytes((ushort)1);
			writeStream.Write(audioFormat, 0, 2);
			// Only the first two of the int's four bytes are written, which hold the low 16 bits
			// on a little-endian machine.
			byte[] channels = BitConverter.GetBytes(numChannels);
			writeStream.Write(channels, 0, 2);
			
			writeStream.Write(BitConverter.GetBytes(sampleRate), 0, 4); //SampeRate
			// For 44100 Hz mono, byte rate is 44100 * 1 * 2 = 88200 and block align is 1 * 2 = 2.
			writeStream.Write(BitConverter.GetBytes(sampleRate * numChannels * bytesPerSample), 0, 4); //ByteRate
			writeStream.Write(BitConverter.GetBytes((ushort)(numChannels * bytesPerSample)), 0, 2); //BlockAlign
			byte[] bitsPerSample = BitConverter.GetBytes((ushort)16);
			writeStream.Write(bitsPerSample, 0, 2);
			byte[] data = Encoding.UTF8.GetBytes("data");
			writeStream.Write(data, 0, 4);
			// WriteWavFile passes the byte length with one channel, so this equals the number of
			// data bytes written after the header.
			byte[] dataSize = BitConverter.GetBytes(totalSamplesToWrite * numChannels);
			writeStream.Write(dataSize, 0, 4);
		}
		
	}
	
	public static void WriteWavFile (byte[] data, int dataLength, int writeSampleRate, String filename)
	{
		Debug.Log("Writing saved data to: " + filename);
		// FileMode.Create truncates an existing file of that name.
		using (FileStream fs = File.Open(filename, FileMode.Create)) {
			WriteHeader(fs, dataLength, 1, writeSampleRate);
			fs.Write(data, 0, dataLength);
			fs.Close();
		}
	}
}
