/*
 * Measures how long an MP3 held in memory plays, by opening the bytes with the NLayer MPEG decoder
 * and reading its reported duration.
 */
using System.IO;
using NLayer;

namespace SymeVia.Windows.Media
{
    /// <summary>
    /// 音声管理クラス
    /// </summary>
    public static class AudioManager
    {
        /// <summary>
        /// MP3データの再生時間を取得します。
        /// </summary>
        /// <param name="mp3data">MP3データ</param>
        /// <returns>再生時間(ミリ秒)</returns>
        public static double GetMp3DurationTime(byte[] mp3data)
        {
            // The byte array is wrapped in a MemoryStream, so no temporary file is needed. The
            // decoder object is disposed once the duration has been read.
            using (var mpeg = new MpegFile(new MemoryStream(mp3data)))
            {
                // The result is in milliseconds as a double, so fractional milliseconds are kept.
                return mpeg.Duration.TotalMilliseconds;
            }
        }
    }
}
