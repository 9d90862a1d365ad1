/*
 * Reads a block container file made of a length-prefixed text header followed by four
 * length-prefixed sections (background, control, drawing, audio). ReadBlock walks the file once
 * and records each section's offset and length. ExpandBlock makes the same pass but also writes
 * each section to a file named in the header. The instance methods copy those results into the
 * inherited fields, so Read or Expand must run before any Get* call. The Get* methods then reopen
 * BlockPath and slice out one section by its stored offset, and the control and drawing sections
 * are also parsed into frame lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;

namespace BrariRel.Contents.Decode
{
   /// <summary>
   /// デコード機能
   /// </summary>
   public class TBCBlockReader : BlockFrame
   {
      /// <summary>
      /// ブロックファイルのフルパス
      /// </summary>
      public string BlockPath { get; private set; }

      /// <summary>
      /// コンストラクタ
      /// </summary>
      public TBCBlockReader() : base()
      {
         // An empty path makes File.Exists fail, so Read and Expand return false until a real path
         // is set.
         BlockPath = string.Empty;
      }

      /// <summary>
      /// コンストラクタ
      /// </summary>
      /// <param name="blkpath">ブロックファイルのパス</param>
      public TBCBlockReader(string blkpath) : base()
      {
         BlockPath = blkpath;
      }

      /// <summary>
      /// デコード処理を行います。
      /// </summary>
      /// <returns>処理が成功した場合はtrue失敗した場合はfalseを返す</returns>
      public bool Read()
      {
         // A missing file is the only case that returns false; a truncated or malformed file
         // throws from ReadBlock instead.
         if (File.Exists(BlockPath) == false) return false;

         BlockFrame block = TBCBlockReader.ReadBlock(BlockPath);

         // Only offsets and lengths are kept, not section bytes, so later Get* calls depend on
         // BlockPath still naming the same unchanged file.
         WorkingPath = block.WorkingPath;
         Header = block.Header;
         Background = block.Background;
         Control = block.Control;
         Drawing = block.Drawing;
         Audio = block.Audio;

         return true;
      }

      /// <summary>
      /// デコード処理を行います。
      /// </summary>
      /// <param name="blkpath">ブロックファイルのパス</param>
      /// <returns>処理が成功した場合はtrue失敗した場合はfalseを返す</returns>
      public bool Read(string blkpath)
      {
         // BlockPath is replaced before reading, so it stays changed even when Read then returns
         // false.
         BlockPath = blkpath;

         return Read();
      }

      /// <summary>
      /// パスを指定して、ブロックファイルを切り出します。
      /// </summary>
      /// <param name="expdir">ブロックファイルを切り出すディレクトリパス</param>
      /// <returns>処理が成功した場合はtrue失敗した場合はfalseを返す</returns>
      public bool Expand(string expdir)
      {
         if (File.Exists(BlockPath) == false) return false;

         // Besides locating sections, this writes every section to disk, so it costs more than
         // Read for the same file.
         BlockFrame block = TBCBlockReader.ExpandBlock(BlockPath, expdir);

         // WorkingPath is the extraction subdirectory here, whereas Read sets it to an empty
         // string.
         WorkingPath = block.WorkingPath;
         Header = block.Header;
         Background = block.Background;
         Control = block.Control;
         Drawing = block.Drawing;
         Audio = block.Audio;

         return true;
      }

      /// <summary>
      /// ブロックファイルのパスとブロックファイルを切り出すファイルパスの指定して、ブロックファイルを切り出します。
      /// </summary>
      /// <param name="blkpath">ブロックファイルのパス</param>
      /// <param name="expdir">ブロックファイルを切り出すディレクトリパス</param>
      /// <returns>処理が成功した場合はtrue失敗した場合はfalseを返す</returns>
      public bool Expand(string blkpath, string expdir)
      {
         BlockPath = blkpath;

         return Expand(expdir);
      }

      /// <summary>
      /// 背景リソースを取得します
      /// </summary>
      /// <returns>背景リソースStreamクラス</returns>
      public Stream GetBackgroundResource()
      {
         // An empty section gives null rather than an empty stream, so callers must check for
         // null.
         if (Background.Length == 0) return null;

         return new MemoryStream(GetBackgroundData());
      }

      /// <summary>
      /// 背景リソースを取得します
      /// </summary>
      /// <returns>背景リソースbyte配列</returns>
      public byte[] GetBackgroundData()
      {
         if (Background.Length == 0) return null;

         // The whole file is loaded on every call, and the section is copied out from the offset
         // that ReadBlock recorded.
         using (var ms = new MemoryStream(File.ReadAllBytes(BlockPath)))
         {
            byte[] data = new byte[Background.Length];

            ms.Seek(Background.Position, SeekOrigin.Begin);
            ms.Read(data, 0, data.Length);

            return data;
         }
      }

      /// <summary>
      /// 背景動作リソースを取得します
      /// </summary>
      /// <returns>背景動作データフレームリスト</returns>
      public IList<BackControlDataFrame> GetControlResource()
      {
         // The three Get*Resource methods for control, drawing and audio share the same
         // seek-and-copy pattern, differing only in the section and the parser used.
         if (Control.Length == 0) return null;

         using (var ms = new MemoryStream(File.ReadAllBytes(BlockPath)))
         {
            byte[] data = new byte[Control.Length];

            ms.Seek(Control.Position, SeekOrigin.Begin);
            ms.Read(data, 0, data.Length);

            return DeserializeBCD(data);
         }
      }

      /// <summary>
      /// 線画リソースを取得します
      /// </summary>
      /// <returns>線画データフレームリスト</returns>
      public IList<PenMoveDataFrame> GetDrawingResource()
      {
         // Returns null for an empty drawing section, which GetDrawingTime does not guard against.
         if (Drawing.Length == 0) return null;

         using (var ms = new MemoryStream(File.ReadAllBytes(BlockPath)))
         {
            byte[] data = new byte[Drawing.Length];

            ms.Seek(Drawing.Position, SeekOrigin.Begin);
            ms.Read(data, 0, data.Length);

            return DeserializePMD(data);
         }
      }

      /// <summary>
      /// 音声リソースを取得します
      /// </summary>
      /// <returns>音声リソースStreamクラス</returns>
      public Stream GetAudioResource()
      {
         if (Audio.Length == 0) return null;

         // Delegates to GetAudioData, which re-checks the length and reads the file again.
         return new MemoryStream(GetAudioData());
      }

      /// <summary>
      /// 音声リソースを取得します
      /// </summary>
      /// <returns>音声リソースbyte配列</returns>
      public byte[] GetAudioData()
      {
         if (Audio.Length == 0) return null;

         using (var ms = new MemoryStream(File.ReadAllBytes(BlockPath)))
         {
            byte[] data = new byte[Audio.Length];

            ms.Seek(Audio.Position, SeekOrigin.Begin);
            ms.Read(data, 0, data.Length);

            return data;
         }
      }

      /// <summary>
      /// 線画動作時に移動に使われた時間を取得します
      /// </summary>
      /// <returns>線画動作時間</returns>
      public int GetDrawingTime()
      {
         // Needs a non-empty drawing section: a zero-length section gives null and an empty list
         // has no last element, and both cases throw.
         IList<PenMoveDataFrame> framedata = GetDrawingResource();
         // The last frame's Time is used as the total, which relies on frames being stored in time
         // order.
         return framedata[framedata.Count - 1].Time;
      }

      /// <summary>
      /// 指定されたブロックファイルのヘッダーを取得します
      /// </summary>
      /// <param name="blkpath">ブロックファイルのフルパス</param>
      /// <returns>ヘッダー情報格納構造体</returns>
      public static BlockHeader ReadHeader(string blkpath)
      {
         BlockHeader header = default(BlockHeader);

         using (var ms = new MemoryStream(File.ReadAllBytes(blkpath)))
         using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
         {
            // The layout starts with a 4-byte little-endian header length followed by that many
            // header bytes in TBC_ENCODE.
            var len = br.ReadInt32();
            var strheader = br.ReadBytes(len);

            header = GetHeader(TBCCommons.TBC_ENCODE.GetString(strheader));
         }

         return header;
      }

      /// <summary>
      /// ブロックファイルのBlockFrameを作成します
      /// </summary>
      /// <param name="blkpath">ブロックファイルのパス</param>
      public static BlockFrame ReadBlock(string blkpath)
      {
         // Only the header and section locations are filled in; no section bytes are kept in the
         // result.
         BlockFrame info = new BlockFrame();

         info.WorkingPath = string.Empty;

         using (var ms = new MemoryStream(File.ReadAllBytes(blkpath)))
         using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
         {
            var len = br.ReadInt32();
            var strheader = br.ReadBytes(len);
            BlockHeader header = GetHeader(TBCCommons.TBC_ENCODE.GetString(strheader));

            DataArea background = default(DataArea);
            // Each section is an Int32 length followed by its bytes. Position is taken after the
            // length is read, so it points at the first content byte. For example, a 20-byte
            // header puts the background length at 24 and its data at 28.
            background.Length = br.ReadInt32();
            background.Position = ms.Position;
            // The bytes are read only to move past this section to the next length prefix; the
            // sections must stay in this fixed order.
            br.ReadBytes(background.Length);

            DataArea control = default(DataArea);
            control.Length = br.ReadInt32();
            control.Position = ms.Position;
            br.ReadBytes(control.Length);

            DataArea drawing = default(DataArea);
            drawing.Length = br.ReadInt32();
            drawing.Position = ms.Position;
            br.ReadBytes(drawing.Length);

            DataArea audio = default(DataArea);
            audio.Length = br.ReadInt32();
            audio.Position = ms.Position;
            br.ReadBytes(audio.Length);

            info.Header = header;
            info.Background = background;
            info.Control = control;
            info.Drawing = drawing;
            info.Audio = audio;
         }

         return info;
      }

      /// <summary>
      /// 指定ディレクトリにブロックファイルを切り出します。
      /// </summary>
      /// <param name="blkpath">ブロックファイルのパス</param>
      /// <param name="expdir">ブロックファイルを切り出すディレクトリ</param>
      /// <returns>ブロックファイル情報</returns>
      public static BlockFrame ExpandBlock(string blkpath, string expdir)
      {
         // Each block gets its own subdirectory named after the file. For example, blkpath
         // "a\scene1.blk" with expdir "out" gives "out\scene1".
         string workdir = Path.Combine(expdir, Path.GetFileNameWithoutExtension(blkpath));

         // CreateDirectory does nothing if the directory already exists, so files from an earlier
         // expansion are overwritten by name.
         Directory.CreateDirectory(workdir);

         BlockFrame info = new BlockFrame();
         info.WorkingPath = workdir;

         using (var ms = new MemoryStream(File.ReadAllBytes(blkpath)))
         using (BinaryReader br = new BinaryReader(ms, TBCCommons.TBC_ENCODE))
         {
            var len = br.ReadInt32();
            var strheader = br.ReadBytes(len);
            BlockHeader header = GetHeader(TBCCommons.TBC_ENCODE.GetString(strheader));

            DataArea background = default(DataArea);
            background.Length = br.ReadInt32();
            background.Position = ms.Position;
            var bgdata = br.ReadBytes(background.Length);
            // The output file name comes from the header, and GetExpandPath rejects names that
            // resolve outside workdir before anything is written.
            File.WriteAllBytes(GetExpandPath(workdir, header.BackgroundName), bgdata);

            DataArea control = default(DataArea);
            control.Length = br.ReadInt32();
            control.Position = ms.Position;
            var cntdata = br.ReadBytes(control.Length);
            File.WriteAllBytes(GetExpandPath(workdir, header.ControlName), cntdata);

            DataArea drawing = default(DataArea);
            drawing.Length = br.ReadInt32();
            drawing.Position = ms.Position;
            var draw = br.ReadBytes(drawing.Length);
            File.WriteAllBytes(GetExpandPath(workdir, header.DrawingName), draw);

            DataArea audio = default(DataArea);
            audio.Length = br.ReadInt32();
            audio.Position = ms.Position;
            var adata = br.ReadBytes(audio.Length);
            File.WriteAllBytes(GetExpandPath(workdir, header.AudioName), adata);

            info.Header = header;
            info.Background = background;
            info.Control = control;
            info.Drawing = drawing;
            info.Audio = audio;
         }

         return info;
      }

      /// <summary>
      /// 切り出し先ディレクトリ内のファイルパスを取得します
      /// </summary>
      /// <param name="workdir">切り出し先ディレクトリ</param>
      /// <param name="name">ファイル名</param>
      /// <returns>ファイルパス</returns>
      private static string GetExpandPath(string workdir, string name)
      {
         // A trailing separator is added so the prefix check cannot match a sibling directory.
         // Without it, "C:\out\blk" would also match "C:\out\blk2\x".
         string basedir = Path.GetFullPath(workdir);
         if (!basedir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            basedir += Path.DirectorySeparatorChar;

         // Resolving the full path collapses ".." segments. For example, name "..\x.png" under
         // "C:\out\blk\" resolves to "C:\out\x.png", which fails the check and throws.
         string fullpath = Path.GetFullPath(Path.Combine(basedir, name));
         if (!fullpath.StartsWith(basedir, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Invalid part name in block header: " + name);

         // The returned path is built from the unresolved workdir, so it stays relative if workdir
         // was relative.
         return Path.Combine(workdir, name);
      }

      /// <summary>
      /// ヘッダー文字列から必要な要素を取得します
      /// </summary>
      private static BlockHeader GetHeader(string strheader)
      {
         // Keys that never appear leave their defaults: null names, a default Size and a
         // DisplayTime of 0.
         BlockHeader header = default(BlockHeader);
         using (var strreader = new StringReader(strheader))
         {
            while (strreader.Peek() > -1)
            {
               // Each line is "key:value". Only the text between the first and second colon is
               // kept, and a recognised key with no colon throws IndexOutOfRangeException.
               string[] line = strreader.ReadLine().Split(':');
               // Unrecognised keys are ignored. If a key repeats, its last occurrence wins.
               switch (line[0])
               {
                  case BlockHeader.BackgroundID:
                     header.BackgroundName = line[1];
                     break;
                  case BlockHeader.ControlID:
                     header.ControlName = line[1];
                     break;
                  case BlockHeader.DrawingID:
                     header.DrawingName = line[1];
                     break;
                  case BlockHeader.AudioID:
                     header.AudioName = line[1];
                     break;
                  case BlockHeader.SizeID:
                     header.DisplaySize = GetDisplaySize(line[1]);
                     break;
                  case BlockHeader.TimeID:
                     // int.Parse throws FormatException on a non-numeric time value.
                     header.DisplayTime = int.Parse(line[1]);
                     break;
               }
            }
         }

         return header;
      }

      /// <summary>
      /// サイズクラス
      /// </summary>
      /// <param name="dispsize">ディスプレイサイズ</param>
      /// <returns>サイズクラスのオブジェクト</returns>
      private static Size GetDisplaySize(string dispsize)
      {
         // The value has the form "width-height", so "640-480" gives a Size of 640 by 480.
         if (string.IsNullOrEmpty(dispsize)) return Size.Empty;

         string[] size = dispsize.Split('-');

         return new Size(int.Parse(size[0]), int.Parse(size[1]));
      }

      /// <summary>
      /// バイト配列を逆順に並び替えます。
      /// </summary>
      /// <param name="bytes">対象のバイト配列</param>
      /// <returns>逆順に並び替えられた配列</returns>
      private static byte[] Reverse(byte[] bytes)
      {
         // Used to turn big-endian fields into the byte order that BitConverter reads on a
         // little-endian machine.
         return bytes.Reverse().ToArray();
      }

      /// <summary>
      /// byte配列の背景コントロールファイルをデシリアライズします。
      /// </summary>
      /// <param name="controldata">背景コントロールファイルのバイト配列</param>
      /// <returns>ストロークデータ</returns>
      internal static IList<BackControlDataFrame> DeserializeBCD(byte[] controldata)
      {
         var framedata = new List<BackControlDataFrame>();

         using (MemoryStream ms = new MemoryStream(controldata))
         using (BinaryReader br = new BinaryReader(ms, Encoding.ASCII))
         {
            // The loop reads records until no byte remains, so a trailing partial record gives
            // short reads and a conversion exception.
            while (br.PeekChar() > -1)
            {
               BackControlDataFrame frame = default(BackControlDataFrame);

               // Each record is 17 bytes, with multi-byte fields stored big-endian: RecordTime
               // (4), Event (1), Left (2), Top (2), Scale (4), PlayTime (4).
               frame.RecordTime = BitConverter.ToInt32(Reverse(br.ReadBytes(4)), 0);
               frame.Event = br.ReadByte();
               frame.Left = BitConverter.ToUInt16(Reverse(br.ReadBytes(2)), 0);
               frame.Top = BitConverter.ToUInt16(Reverse(br.ReadBytes(2)), 0);
               frame.Scale = BitConverter.ToInt32(Reverse(br.ReadBytes(4)), 0);
               frame.PlayTime = BitConverter.ToInt32(Reverse(br.ReadBytes(4)), 0);

               framedata.Add(frame);
            }
         }

         return framedata;
      }

      /// <summary>
      /// byte配列の線画動作ファイルをデシリアライズします。
      /// </summary>
      /// <param name="drawdata">線画動作ファイルのバイト配列</param>
      /// <returns>線画動作ストローク</returns>
      internal static IList<PenMoveDataFrame> DeserializePMD(byte[] drawdata)
      {
         var framedata = new List<PenMoveDataFrame>();

         using (MemoryStream ms = new MemoryStream(drawdata))
         using (BinaryReader br = new BinaryReader(ms, Encoding.ASCII))
         {
            while (br.PeekChar() > -1)
            {
               // Unlike the control data, these fields are read little-endian as stored. C#
               // evaluates arguments left to right, so the 20-byte record layout matches the
               // constructor parameter order: 4, 2, 2, 4, 2, 2, 1, 2, 1.
               var dframe = new PenMoveDataFrame(br.ReadInt32(), br.ReadUInt16(), br.ReadUInt16(), br.ReadInt32(), br.ReadUInt16(), br.ReadUInt16(), br.ReadByte(), br.ReadUInt16(), br.ReadByte());
               framedata.Add(dframe);
            }
         }

         return framedata;
      }
   }
}
