/*
 * Resamples audio by repeating or dropping whole samples, with no interpolation. The array
 * overloads pin their arrays and forward to pointer versions, which walk input and output with an
 * accumulator. Each input sample is written as many times as the accumulated dest/src ratio
 * allows, and indices go through BufferUtils.RingBufferWrap with the given ring sizes. Variants
 * cover float and byte data, RingBuffer<byte> streams, and a position-stepping version that
 * returns a new array.
 */
using System;

namespace quadaRa.Core.Utils
{
  public static class SampleRateConverter
  {
    /// <summary>
    /// Output samples per input sample: 48000 to 16000 gives 1/3, and 16000 to 48000 gives 3.
    /// </summary>
    public static double ConversionFactor(
      double srcSampleRate,
      double destSampleRate)
    {
      return destSampleRate / srcSampleRate;
    }

    // Pass the ring buffer size if the input and output is from a ring buffer.
    public static int ConvertSampleRates(
      double srcSampleRate,
      double destSampleRate,
      float[] inputBuffer,
      float[] outputBuffer,
      int inputRingBufferSize  = 0,
      int outputRingBufferSize = 0)
    {
      // Uses both whole arrays starting at index 0.
      return ConvertSampleRates(srcSampleRate,
        destSampleRate,
        inputBuffer,
        0,
        inputBuffer.Length,
        outputBuffer,
        0,
        outputBuffer.Length,
        inputRingBufferSize,
        outputRingBufferSize);
    }

    // Pass the ring buffer size if the input and output is from a ring buffer.
    public static unsafe int ConvertSampleRates(
      double srcSampleRate,
      double destSampleRate,
      float[] inputBuffer,
      int inputOffset,
      int inputCount,
      float[] outputBuffer,
      int outputOffset,
      int outputCount,
      int inputRingBufferSize  = 0,
      int outputRingBufferSize = 0)
    {
      // Pins both arrays so the garbage collector cannot move them while the pointer overload
      // indexes them.
      fixed (float* inputPtr = inputBuffer)
      fixed (float* outputPtr = outputBuffer)
          return ConvertSampleRates(srcSampleRate,
            destSampleRate,
            inputPtr,
            inputOffset,
            inputCount,
            outputPtr,
            outputOffset,
            outputCount,
            inputRingBufferSize,
            outputRingBufferSize);
    }

    // Pass the ring buffer size if the input and output is from a ring buffer.
    public static unsafe int ConvertSampleRates(
      double  srcSampleRate,
      double  destSampleRate,
      float*  inputBuffer,
      int     inputOffset,
      int     inputCount,
      float*  outputBuffer,
      int     outputOffset,
      int     outputCount,
      int     inputRingBufferSize  = 0,
      int     outputRingBufferSize = 0)
    {
      // Trace with factor 0.5: the accumulator starts at 0.5, input 0 is written and it falls to
      // -0.5. Adding 0.5 gives 0, so input 1 is skipped. Adding again gives 0.5, so input 2 is
      // written. Every other sample survives. With factor 2, each input sample is written twice.
      double conversionFactor = ConversionFactor(srcSampleRate,
        destSampleRate);
      int inputIndex          = 0;
      int outputIndex         = 0;
      double accumulator      = conversionFactor;
      int written             = 0;
      // Stops when either side runs out. The result counts samples written, not input consumed,
      // and can be below outputCount.
      while (inputIndex < inputCount && outputIndex < outputCount)
      {
        for (; accumulator > 0d && outputIndex < outputCount;
          accumulator -= 1.0)
        {
          outputBuffer[
            BufferUtils.RingBufferWrap(outputIndex + outputOffset,
              outputRingBufferSize)] =
            inputBuffer[
              BufferUtils.RingBufferWrap(inputIndex + inputOffset,
                inputRingBufferSize)];
          ++written;
          ++outputIndex;
        }
        accumulator += conversionFactor;
        ++inputIndex;
      }
      return written;
    }
    
    /// <summary>
    /// Reads one byte at a time and writes repeated copies. convertCount limits bytes written, not
    /// bytes read. The accumulator restarts with every call, so the ratio is not carried across
    /// calls.
    /// </summary>
    public static int ConvertSampleRates(
      double                  srcSampleRate,
      double                  destSampleRate,
      RingBuffer<byte>        inputBuffer,
      RingBuffer<byte>        outputBuffer,
      int                     convertCount)
    {
      double conversionFactor = ConversionFactor(srcSampleRate,
        destSampleRate);
      double accumulator      = conversionFactor;
      int converted           = 0;
      while (0 < inputBuffer.Count && converted < convertCount)
      {
        byte sample = inputBuffer.Read();
        for (; accumulator > 0d && converted < convertCount; ++converted)
        {
          outputBuffer.Write(new byte[] {sample});
          accumulator -= 1.0;
        }
        accumulator += conversionFactor;
      }
      return converted;
    }
    
    /// <summary>
    /// Steps a fractional read position by src/dest per output sample and floors it. With count 4,
    /// 48000 to 24000 allocates ceil(2) = 2 entries reading input 0 and 2. 24000 to 48000 gives 8
    /// entries reading 0,0,1,1,2,2,3,3.
    /// </summary>
    public static unsafe float[] ConvertSampleRates(
      double srcSampleRate,
      double destSampleRate,
      float* input,
      uint count)
    {
      double position = 0.0;
      double step = srcSampleRate / destSampleRate;
      float[] result = new
        float[(int) Math.Ceiling(count * destSampleRate /
                                 srcSampleRate)];
      for (int index = 0; index < result.Length; ++index)
      {
        result[index] = input[(int) Math.Floor(position)];
        position += step;
      }
      return result;
    }

    // Pass the ring buffer size if the input and output is from a ring buffer.
    public static int ConvertSampleRates(
      double srcSampleRate,
      double destSampleRate,
      byte[] inputBuffer,
      byte[] outputBuffer,
      int inputRingBufferSize  = 0,
      int outputRingBufferSize = 0)
    {
      // Byte counterpart of the float whole-array overload.
      return ConvertSampleRates(srcSampleRate,
        destSampleRate,
        inputBuffer,
        0,
        inputBuffer.Length,
        outputBuffer,
        0,
        outputBuffer.Length,
        inputRingBufferSize,
        outputRingBufferSize);
    }

    // Pass the ring buffer size if the input and output is from a ring buffer.
    public static unsafe int ConvertSampleRates(
      double srcSampleRate,
      double destSampleRate,
      byte[] inputBuffer,
      int inputOffset,
      int inputCount,
      byte[] outputBuffer,
      int outputOffset,
      int outputCount,
      int inputRingBufferSize  = 0,
      int outputRingBufferSize = 0)
    {
      // Pins both byte arrays for the pointer overload, as the float version does.
      fixed (byte* inputPtr = inputBuffer)
      fixed (byte* outputPtr = outputBuffer)
        return ConvertSampleRates(srcSampleRate,
          destSampleRate,
          inputPtr,
          inputOffset,
          inputCount,
          outputPtr,
          outputOffset,
          outputCount,
          inputRingBufferSize,
          outputRingBufferSize);
    }

    // Pass the ring buffer size if the input and output is from a ring buffer.
    public static unsafe int ConvertSampleRates(
      double          srcSampleRate,
      double          destSampleRate,
      byte*           inputBuffer,
      int             inputOffset,
      int             inputCount,
      byte*           outputBuffer,
      int             outputOffset,
      int             outputCount,
      int             inputRingBufferSize  = 0,
      int             outputRingBufferSize = 0)
    {
      // Same accumulator walk as the float pointer version, with each byte treated as one sample.
      double conversionFactor = ConversionFactor(srcSampleRate,
        destSampleRate);
      int inputIndex          = 0;
      int outputIndex         = 0;
      double accumulator      = conversionFactor;
      int written             = 0;
      while (inputIndex < inputCount && outputIndex < outputCount)
      {
        for (; accumulator > 0d && outputIndex < outputCount;
          accumulator -= 1.0)
        {
          outputBuffer[
            BufferUtils.RingBufferWrap(outputIndex + outputOffset,
              outputRingBufferSize)] =
            inputBuffer[
              BufferUtils.RingBufferWrap(inputIndex + inputOffset,
                inputRingBufferSize)];
          ++written;
          ++outputIndex;
        }
        accumulator += conversionFactor;
        ++inputIndex;
      }
      return written;
    }
  }
}
