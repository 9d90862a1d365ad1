/*
 * Reads a whole container file into memory and parses it in one pass. The header holds a system
 * name, play flags, two password fields, a viewing period and tagged chunks. A sequence chunk of
 * per-block text records follows, then four size-prefixed binary regions for each block. Read
 * loads the bytes and ParsingFile runs header, sequence and resource parsing in that order,
 * because the block count taken from the sequence drives the resource loop. Parsing records only
 * offsets and lengths; the region getters later seek in the shared RawStream and copy each region
 * out, and static helpers convert control and pen-move frames to and from bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

using SymeVia.Models;
using SymeVia.Windows.Media;

namespace BrariRel.Contents.Decode
{
    /// <summary>
    /// .tbcファイルの読み込みを担うクラスです。
    /// </summary>
    public class TBCFileReader : TBFileReader, IDisposable
    {
        // パスワードデータ
        private byte[] passwordsData;
        // 管理者

        private byte[] adminpasswordsData;
        /// <summary>
        /// Header viewing period as ASCII text with trailing NUL characters removed; an empty value
        /// means no period is set, which is what IsPeriod tests.
        /// </summary>
        private string viewablePeriod;
        /// <summary>
        /// Set by Dispose so that a second call does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// 参加者ロックが設定されているかどうかを取得します。
        /// </summary>
        public override bool IsMemberOnly
        {
            // This reader always reports false here, as it does for the three properties below; no
            // header field sets these features.
            get { return false; }
        }
        /// <summary>
        /// ネットワーク(タッチ)モードかどうかを取得します。
        /// </summary>
        public override bool IsReferURL
        {
            get { return false; }
        }
        public override bool IsQuestionMode
        {
            get { return false; }
        }
        public override bool IsHayawakari
        {
            get { return false; }
        }

        /// <summary>
        /// 参加者パスワードが設定されているかどうかを取得します。
        /// </summary>
        public override bool IsPassword
        {
            // ParsingHeader strips every zero byte from the password field, so a field made only
            // of padding leaves an empty array and reads as no password.
            get { return (passwordsData != null && passwordsData.Length > 0); }
        }

        /// <summary>
        /// 管理者パスワードが設定されているかどうかを取得します。
        /// </summary>
        public override bool IsAdminPassword
        {
            get { return (adminpasswordsData != null && adminpasswordsData.Length > 0); }
        }

        /// <summary>
        /// 表示期間が設定されているかどうかを取得します。
        /// </summary>
        public override bool IsPeriod
        {
            get { return !string.IsNullOrEmpty(viewablePeriod); }
        }

        /// <summary>
        /// 後片付け画面が設定されているかどうかを取得します。
        /// </summary>
        public override bool IsFinalScreen
        {
            // A length above zero means ParsingHeader recorded a final-screen region;
            // GetBackgroundResource uses this to choose between that region and the built-in
            // image.
            get { return (finalScreen.Length > 0); }
        }

        /// <summary>
        /// ことなりが設定されているかどうかを取得します。
        /// </summary>
        public override bool IsChapter
        {
            // ParsingSequence always assigns a list, so after parsing this is false only when no
            // sequence record carries a chapter name.
            get { return (chapterList != null && chapterList.Count > 0); }
        }

        /// <summary>
        /// コンストラクタです。「string.Empty」が指定された場合 本メソッドを実行しても ブロック数に反映されません。
        /// ファイル読み込みに「Read()」メソッドを呼び出す必要があります。
        /// </summary>
        public TBCFileReader() : this(string.Empty)
        { }


        /// <summary>
        /// 指定したパスのファイルを解析対象に設定します。
        /// 「Read()」メソッド実行後 ブロック数が 0 以上であれば正常に処理されてます。
        /// </summary>
        /// <param name="filepath">解析するファイルのパス</param>
        public TBCFileReader(string filepath) : base(filepath)
        {
            // Starts with no period and no category; Read() sets the category from the file
            // extension, while the byte and stream overloads leave it unchanged.
            viewablePeriod = string.Empty;
            Category = FileCategory.None;
        }


        /// <summary>
        /// 解析対象のファイルを参照し、ファイル解析をします。
        /// </summary>
        public override void Read()
        {
            // The base call runs first; the checks below then fail with code 0 for a missing file
            // and code 1 for an extension that GetCategory does not map.
            base.Read();
            if (!FileManager.FileExists(FilePath))
            {
                throw new TBCReadException("File not found", 0);
            }
            FileCategory cate = GetCategory(FilePath);
            if (cate == FileCategory.None)
            {
                throw new TBCReadException("Unsupported format", 1);
            }
            Category = cate;
            // The whole file is loaded into memory so later region reads can seek freely without
            // keeping the file open.
            RawStream = new MemoryStream(File.ReadAllBytes(FilePath));
            Length = RawStream.Length;
            ParsingFile();
        }
        /// <summary>
        /// 指定したパスのファイルを参照し、ファイル解析をします。
        /// </summary>
        /// <param name="filepath">解析するファイルのパス</param>
        public override void Read(string filepath)
        {
            base.Read(filepath);
            // After the base overload handles the path argument, the existence check, extension
            // check and parsing all go through Read().
            Read();
        }
        /// <summary>
        /// データを参照し、ファイル解析をします。
        /// </summary>
        /// <param name="filedata"></param>
        public void Read(byte[] filedata)
        {
            // Parses data already in memory and skips the file and extension checks, so Category
            // keeps whatever value it had.
            RawStream = new MemoryStream(filedata);
            Length = RawStream.Length;
            ParsingFile();
        }

        /// <summary>
        /// ストリームを参照し、ファイル解析をします。
        /// </summary>
        /// <param name="stream"></param>
        public void Read(Stream stream)
        {
            // Copies from the source stream's current position to its end into a private buffer,
            // so the caller keeps ownership of the source and may close it once this returns.
            RawStream = new MemoryStream();
            stream.CopyTo(RawStream);
            // CopyTo leaves the copy positioned at its end, and ParsingFile must start reading at
            // the system name.
            RawStream.Position = 0;
            Length = RawStream.Length;
            ParsingFile();
        }

        /// <summary>
        /// 指定したファイルのカテゴリを取得します。
        /// </summary>
        /// <param name="filepath">カテゴリを取得するファイルのパス</param>
        /// <returns>FileCategoryの列挙型からカテゴリを返します。対応していない拡張子の場合は「FileCategory.None」を返却します。</returns>
        public static FileCategory GetCategory(string filepath)
        {
            // Path.GetExtension keeps the leading dot, so the upper-cased value, dot included, is
            // what must appear in TBC_EXTENSIONS and in the category table.
            string extension = Path.GetExtension(filepath).ToUpper();
            if (!TBCCommons.TBC_EXTENSIONS.Contains(extension))
            {
                // 拡張子が一致しない場合
                return FileCategory.None;
            }
            return TBCCommons.TBC_SETTABLE[extension];
        }

        /// <summary>
        /// ファイルダイアログのフィルタアイテムを取得します。
        /// </summary>
        /// <returns></returns>
        public static string GetFilter()
        {
            string extentions = string.Empty;
            foreach (string extension in TBCCommons.TBC_EXTENSIONS)
            {
                // Builds one wildcard per extension; for example ".A" and ".B" give "*.A;*.B;"
                // before the trailing semicolon is trimmed.
                extentions += string.Format("*{0};", extension);
            }
            extentions = extentions.TrimEnd(';');
            // The same pattern serves as both label and filter, giving "(*.A;*.B)|*.A;*.B" for the
            // example above.
            return string.Format("({0})|{0}", extentions);
        }

        /// <summary>
        /// シーケンスなしの.drwファイルと.algファイルを取得します。
        /// </summary>
        /// <param name="respath"></param>
        /// <returns></returns>
        public static IList<BackControlDataFrame> GetControlResource(string respath)
        {
            if (!FileManager.FileExists(respath))
            {
                return null;
            }
            // Treats the whole file as one run of control frames, with no sequence record
            // involved; a missing file gives null rather than an exception.
            return DeserializeBCD(File.ReadAllBytes(respath));
        }
        public static IList<PenMoveDataFrame> GetDrawingResource(string respath)
        {
            if (!FileManager.FileExists(respath))
            {
                return null;
            }
            // Same as the control variant, but decodes the file as pen-move frames.
            return DeserializePMD(File.ReadAllBytes(respath));
        }

        /// <summary>
        /// 参加者パスワードを取得します。
        /// </summary>
        /// <returns>取得できない場合は空文字を返却します</returns>
        public override string GetPasswords()
        {
            if (IsPassword)
            {
                // A copy is passed so the stored field is never handed to ShiftData itself; the
                // result is decoded as ASCII, one character per byte.
                byte[] bytes = TBCCommons.ShiftData((byte[])passwordsData.Clone(), false);
                return Encoding.ASCII.GetString(bytes);
            }
            return string.Empty;
        }

        /// <summary>
        /// 管理者パスワードを取得します。
        /// </summary>
        /// <returns>取得できない場合は空文字を返却します</returns>
        public override string GetAdminPasswords()
        {
            if (IsAdminPassword)
            {
                // Same decoding as GetPasswords, applied to the administrator field.
                byte[] bytes = TBCCommons.ShiftData((byte[])adminpasswordsData.Clone(), false);
                return Encoding.ASCII.GetString(bytes);
            }
            return string.Empty;
        }

        /// <summary>
        /// 表示可能期間を取得します。
        /// </summary>
        /// <returns>取得できない場合は「null」を返却します</returns>
        public override Tuple<DateTime, DateTime> GetViewablePeriod()
        {
            if (IsPeriod)
            {
                // The period text holds two dates back to back; a 16-character value splits at
                // index 8 into a start half and an end half.
                string strFirst = viewablePeriod.Substring(0, (viewablePeriod.Length / 2));
                string strEnd = viewablePeriod.Substring(viewablePeriod.Length / 2);
                // ParseExact throws FormatException unless each half is exactly eight digits
                // forming a valid yyyyMMdd date, so a malformed period fails here rather than
                // returning null.
                DateTime firstTime = DateTime.ParseExact(strFirst, "yyyyMMdd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None);
                DateTime endTime = DateTime.ParseExact(strEnd, "yyyyMMdd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None);
                return new Tuple<DateTime, DateTime>(firstTime, endTime);
            }
            return null;
        }


        /// <summary>
        /// 「ことなり」が設定されてる場合、「ことなり」リストを返却します。 存在しない場合は「null」を返却します。
        /// </summary>
        /// <returns></returns>
        public override IList<ChapterData> GetChapter()
        {
            if (!IsChapter)
            {
                return null;
            }
            // Returns the reader's own list, so changes made by the caller show up in later calls.
            return chapterList;
        }

        /// <summary>
        /// 各配信コンテンツの再生時間を取得します。
        /// </summary>
        /// <returns>取得可能な場合は再生時間のリストを取得できない場合は「null」を取得します</returns>
        public override IList<TimeSpan> GetDuration()
        {
            // Before parsing, or when there are no blocks, there is no duration to report.
            if (BlockCount <= 0)
            {
                return null;
            }
            // Recomputes through GetMp3Duration when no list is cached or any entry is zero.
            // GetMp3Duration itself stores zero for a block it cannot measure, so such a block
            // causes a new scan on every call.
            if (DurationList == null
                || DurationList.Count == 0
                || DurationList.Contains(TimeSpan.Zero))
            {
                // AudioManagerにてサポートされてないフォーマットが存在し再生時間が「0」だった場合
                DurationList = GetMp3Duration();
            }
            return DurationList;
        }

        /// <summary>
        /// 指定した番号の背景画像を「System.IO.Stream」オブジェクトで取得します。指定した番号が存在しない場合は「null」を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から 指定してください</param>
        /// <returns></returns>
        public override Stream GetBackgroundResource(int num)
        {
            // Valid numbers run from 0 to BlockCount inclusive, and the extra index BlockCount
            // selects the closing screen. With three blocks, 0 to 2 return block backgrounds, 3
            // returns the closing image and 4 returns null.
            if (num < 0 || num > BlockCount)
            {
                return null;
            }
            else if (num < BlockCount)
            {
                // 配置番号が存在する場合
                return new MemoryStream(GetBackgroundData(num));
            }
            else
            {
                // 配置番号が存在しない場合

                // 後片付け画面が存在す場合
                if (IsFinalScreen)
                {
                    // Reads the final-screen region recorded by ParsingHeader straight from the
                    // shared stream.
                    byte[] workfile = new byte[finalScreen.Length];
                    RawStream.Seek(finalScreen.Position, SeekOrigin.Begin);
                    RawStream.Read(workfile, 0, finalScreen.Length);
                    return new MemoryStream(workfile);
                }

                // 恒久表示データもなく 配置番号も存在しない場合
                MemoryStream ms = new MemoryStream();
                // With no final-screen chunk, the built-in image is encoded as PNG into a new
                // stream.
                BrariRelCodec.Properties.Resources.finaldefimage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms;
            }
        }

        /// <summary>
        /// 指定した番号の制御情報データを取得します。指定した番号が存在しない場合は「null」を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から 指定してください</param>
        /// <returns></returns>
        public override IList<BackControlDataFrame> GetControlResource(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }
            // Blocks with a positive still-image show time expose no control frames; only blocks
            // with a show time of zero or less are decoded.
            if (sequenceList[num].ShowTime > 0)
            {
                return null;
            }

            return DeserializeBCD(GetControlData(num));
        }

        /// <summary>
        /// 指定した番号の描画情報のリストを取得します。指定した番号が存在しない場合は「null」を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から 指定してください</param>
        /// <returns></returns>
        public override IList<PenMoveDataFrame> GetDrawingResource(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }
            // Same show-time rule as GetControlResource.
            if (sequenceList[num].ShowTime > 0)
            {
                return null;
            }

            return DeserializePMD(GetDrawingData(num));
        }

        /// <summary>
        /// 指定した番号の音声ストリームを取得します。指定した番号が存在しない場合は「null」を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から指定してください</param>
        /// <returns></returns>
        public override Stream GetAudioResource(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }

            // The returned stream wraps a fresh copy of the region, so the caller may dispose it
            // without touching RawStream.
            return new MemoryStream(GetAudioData(num));
        }

        /// <summary>
        /// 指定番号のバイナリデータのデータ名を返します。
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override ResourceName GetResourceName(int num)
        {
            // Out-of-range numbers return this instance with its names left unset.
            ResourceName resName = new ResourceName();

            // 指定した番号が存在しない場合は空のデータ名を返却
            if (num < 0 || num >= BlockCount)
            {
                return resName;
            }

            FileSequence fseq = sequenceList[num];
            resName.Background = fseq.BackgroundName;
            resName.Control = fseq.ControlName;
            resName.Drawing = fseq.DrawingName;
            resName.Audio = fseq.AudioName;
            return resName;
        }

        /// <summary>
        /// 指定番号のブロック種類を返却します。
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public override BlockCategory GetBlockCategory(int num)
        {
            // 指定した番号が存在しない場合は「None」を返却
            if (num < 0 || num >= BlockCount)
            {
                return BlockCategory.None;
            }
            // The stored type is cast straight to BlockCategory without checking that it is a
            // defined member.
            return (BlockCategory)sequenceList[num].Type;
        }

        /// <summary>
        /// 制御情報の参照先の画面サイズを返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から指定してください</param>
        /// <returns></returns>
        public override Size GetDisplaySize(int num)
        {
            // 指定した番号が存在しない場合は「Empty」を返却
            if (num < 0 || num >= BlockCount)
            {
                return Size.Empty;
            }

            // Size.Empty is also what the parser stores for an empty size field, so an empty
            // result does not by itself mean the number was out of range.
            return sequenceList[num].DisplaySize;
        }

        /// <summary>
        /// 静止画表示時間を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から指定してください</param>
        /// <returns></returns>
        public override int GetShowTime(int num)
        {
            // 指定した番号が存在しない場合は「0」を返却
            if (num < 0 || num >= BlockCount)
            {
                return 0;
            }

            // Zero is both the out-of-range result and a possible stored value.
            return sequenceList[num].ShowTime;
        }

        /// <summary>
        /// リンク情報を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から指定してください</param>
        /// <returns></returns>
        public override Tuple<string, string> GetLinkData(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }
            var file = sequenceList[num];

            // Either part may be an empty string when the record's link lines were blank.
            return new Tuple<string, string>(file.LinkName, file.LinkAddress);
        }

        /// <summary>
        /// 回答モード情報を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から指定してください</param>
        /// <returns></returns>
        public override Tuple<IList<Rect>, IList<IList<int>>> GetAnswerData(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }
            var fdata = sequenceList[num];
            // Copies both lists so callers can change the result without altering the parsed
            // sequence; a record without answer data yields two empty lists rather than null.
            List<Rect> rectList = new List<Rect>(fdata.AnswerRects ?? new List<Rect>());
            List<IList<int>> grpList = new List<IList<int>>();
            foreach (IList<int> item in fdata.AnswerGroups ?? new List<IList<int>>())
            {
                // Each inner group is copied as well, not only the outer list.
                List<int> outitem = new List<int>(item);
                grpList.Add(outitem);
            }

            return new Tuple<IList<Rect>, IList<IList<int>>>(rectList, grpList);
        }




        /// <summary>
        /// 指定した番号の背景画像データを取得します。指定した番号が存在しない場合は「null」を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から 指定してください</param>
        /// <returns></returns>
        public override byte[] GetBackgroundData(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }

            // Offset and length come from ParsingResource. The read moves the shared RawStream
            // position, and every region getter seeks first for that reason.
            DataArea back = backgroundResources[num];
            byte[] workfile = new byte[back.Length];
            RawStream.Seek(back.Position, SeekOrigin.Begin);
            RawStream.Read(workfile, 0, back.Length);
            return workfile;
        }

        /// <summary>
        /// 指定した番号の制御情報のデータを取得します。指定した番号が存在しない場合は「null」を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から 指定してください</param>
        /// <returns></returns>
        public override byte[] GetControlData(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }

            // Same seek-and-copy as GetBackgroundData, using the block's control region.
            DataArea ctrl = controlResources[num];
            byte[] workfile = new byte[ctrl.Length];
            RawStream.Seek(ctrl.Position, SeekOrigin.Begin);
            RawStream.Read(workfile, 0, ctrl.Length);
            return workfile;
        }

        /// <summary>
        /// 指定した番号の描画情報データを取得します。指定した番号が存在しない場合は「null」を返却します。
        /// </summary>
        /// <param name="num">ブロック番号を 0から 指定してください</param>
        /// <returns></returns>
        public override byte[] GetDrawingData(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }

            // Same seek-and-copy, using the block's drawing region.
            DataArea draw = drawingResources[num];
            byte[] workfile = new byte[draw.Length];
            RawStream.Seek(draw.Position, SeekOrigin.Begin);
            RawStream.Read(workfile, 0, draw.Length);
            return workfile;
        }

        /// <summary>
        /// Returns a fresh copy of the block's audio region, or null for an out-of-range number.
        /// </summary>
        public override byte[] GetAudioData(int num)
        {
            // 指定した番号が存在しない場合は「null」を返却
            if (num < 0 || num >= BlockCount)
            {
                return null;
            }

            DataArea audio = audioResources[num];
            byte[] workfile = new byte[audio.Length];
            RawStream.Seek(audio.Position, SeekOrigin.Begin);
            RawStream.Read(workfile, 0, audio.Length);
            return workfile;
        }

        #region リソース読み込み

        /// <summary>
        /// ファイルを解析してリソースデータのオフセットサイズとデータサイズのリストを取得します。
        /// </summary>
        private void ParsingFile()
        {
            // leaveOpen is true, so disposing the reader here keeps RawStream open for the later
            // Seek and Read calls in the region getters.
            using (var reader = new BinaryReader(RawStream, TBCCommons.TBC_ENCODE, true))
            {
                // Order matters here. The header leaves the reader just past the sequence chunk,
                // ParsingSequence sets BlockCount from it, and ParsingResource reads BlockCount
                // groups of regions from that position.
                ParsingHeader(reader);
                ParsingSequence();
                ParsingResource(reader);
            }
        }

        /// <summary>
        /// ヘッダを解析します。
        /// </summary>
        /// <param name="reader">読み込みストリーム</param>
        private void ParsingHeader(BinaryReader reader)
        {
            // システム識別名
            string tbname = new string(reader.ReadChars(TBCommons.TB_NAME.Length));
            // A name mismatch is reported as code 100 before any other field is read.
            if (!tbname.Equals(TBCommons.TB_NAME))
            {
                throw new TBCReadException("Wrong System", 100);
            }

            // Only the two lowest bits are used: bit 0 sets speed play and bit 1 sets loop play,
            // so a value of 3 sets both. A cleared bit leaves its property as it was.
            byte flags = reader.ReadByte();
            if ((flags & 0x01) > 0)
            {
                // フラグビットが立っていた場合
                IsSpeedPlay = true;
            }
            if ((flags & 0x02) > 0)
            {
                // フラグビットが立っていた場合
                IsLoopPlay = true;
            }

            // 参加者パスワードデータ
            passwordsData = reader.ReadBytes(TBCCommons.TBC_PASSLENGTH).Where(pbyte => pbyte != 0x00).ToArray();
            // 管理者パスワードデータ
            adminpasswordsData = reader.ReadBytes(TBCCommons.TBC_PASSLENGTH).Where(pbyte => pbyte != 0x00).ToArray();

            // 表示開始期限
            viewablePeriod = Encoding.ASCII.GetString(reader.ReadBytes(TBCCommons.TBC_PERIODLENGTH)).TrimEnd('\0');

            // The password fields and the period field above are read outside this block; only
            // failures in the chunk loop below become code 200. That includes size errors from
            // ReadDataSize and parse errors inside GetFileSequence.
            try
            {
                // 管理者データ拡張情報
                do
                {
                    // 拡張情報の取得
                    string dataclass = new string(reader.ReadChars(TBCCommons.TBC_IDLENGTH));
                    // Each chunk is an identifier of TBC_IDLENGTH characters followed by a checked
                    // 32-bit size.
                    int datasize = ReadDataSize(reader);
                    if (dataclass.Equals(TBCCommons.TBC_SEQUENCE))
                    {
                        // The sequence chunk ends the header. Breaking here leaves the reader at
                        // the first resource region, so anything placed after this chunk is read
                        // as resource data.
                        sequenceList = GetFileSequence(reader, datasize);
                        break;
                    }
                    if (dataclass.Equals(TBCCommons.TBC_FINALSCREEN))
                    {
                        // Only the offset and length of the final screen are recorded; its bytes
                        // are skipped.
                        finalScreen = GetAreaFinalScreen(reader, datasize);
                    }
                    else
                    {
                        // Unrecognised chunks are skipped by their declared size.
                        reader.ReadBytes(datasize);
                    }
                } while (reader.PeekChar() > -1);
            }
            catch (Exception)
            {
                throw new TBCReadException("Header Error", 200);
            }
        }


        /// <summary>
        /// リソースを解析します。
        /// </summary>
        /// <param name="reader">読み込みストリーム</param>
        private void ParsingResource(BinaryReader reader)
        {
            List<DataArea> backLists = new List<DataArea>();
            List<DataArea> ctrlLists = new List<DataArea>();
            List<DataArea> drawLists = new List<DataArea>();
            List<DataArea> audioLists = new List<DataArea>();
            try
            {
                // Each block contributes four size-prefixed regions in the fixed order background,
                // control, drawing, audio.
                for (int num = 0; num < BlockCount; num++)
                {
                    // 背景リソースデータ
                    int datasize = ReadDataSize(reader);
                    // The stored offset is the position just after the size prefix, so it points
                    // at the first data byte; a prefix read at offset 500 gives a region starting
                    // at 504.
                    DataArea back = new DataArea((int)(reader.BaseStream.Position), datasize);
                    reader.ReadBytes(datasize);

                    // 制御情報データ
                    datasize = ReadDataSize(reader);
                    DataArea ctrl = new DataArea((int)(reader.BaseStream.Position), datasize);
                    reader.ReadBytes(datasize);

                    // 描画情報データ
                    datasize = ReadDataSize(reader);
                    DataArea draw = new DataArea((int)(reader.BaseStream.Position), datasize);
                    reader.ReadBytes(datasize);

                    // 音声情報データ
                    datasize = ReadDataSize(reader);
                    DataArea audio = new DataArea((int)(reader.BaseStream.Position), datasize);
                    reader.ReadBytes(datasize);

                    backLists.Add(back);
                    ctrlLists.Add(ctrl);
                    drawLists.Add(draw);
                    audioLists.Add(audio);
                }
            }
            catch (Exception)
            {
                // Any failure in the loop, including a size larger than the remaining bytes,
                // becomes code 300.
                throw new TBCReadException("Resource Error", 300);
            }
            // The fields are replaced only after every block has parsed, so a failure leaves the
            // earlier lists in place.
            backgroundResources = backLists;
            controlResources = ctrlLists;
            drawingResources = drawLists;
            audioResources = audioLists;
        }

        private void ParsingSequence()
        {
            // シーケンス情報からBlockCountを取得
            BlockCount = sequenceList.Count;

            // 章設定を列挙
            List<ChapterData> dlist = new List<ChapterData>();
            for (int i = 0; i < sequenceList.Count; i++)
            {
                // A chapter entry is added for each record with a non-empty chapter name, keeping
                // its block index; names on records 0 and 4 give two entries with indices 0 and 4.
                if (!string.IsNullOrEmpty(sequenceList[i].ChapterName))
                {
                    ChapterData tdata = new ChapterData(i, sequenceList[i].ChapterName);
                    dlist.Add(tdata);
                }
            }
            chapterList = dlist;
        }

        /// <summary>
        /// 後片付け画面情報となるファイルデータのオフセットサイズとデータサイズを取得します。
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="datasize"></param>
        /// <returns></returns>
        private static int ReadDataSize(BinaryReader reader)
        {
            // The size is a little-endian 32-bit value, as BinaryReader reads it.
            int datasize = reader.ReadInt32();
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            // Rejects a negative size or one larger than what remains. With a 100-byte stream at
            // position 40, a size of 61 throws while 60 is accepted.
            if (datasize < 0 || datasize > remaining)
            {
                throw new InvalidDataException("Invalid data size");
            }
            return datasize;
        }

        private DataArea GetAreaFinalScreen(BinaryReader reader, int datasize)
        {
            // The region starts right after the size prefix the caller has already consumed.
            Int32 startpoint = (int)reader.BaseStream.Position;
            DataArea writeArea = new DataArea(startpoint, datasize);
            reader.ReadBytes(datasize);
            return writeArea;
        }

        /// <summary>
        /// シーケンスファイルを解析して、リストを返却します。
        /// </summary>
        /// <param name="reader">読み込みストリーム</param>
        /// <param name="datasize">ファイルサイズ</param>
        /// <returns></returns>
        private IList<FileSequence> GetFileSequence(BinaryReader reader, int datasize)
        {
            List<FileSequence> finfoList = new List<FileSequence>();
            // The chunk payload is copied into its own stream, so reading its blocks cannot run
            // past the chunk into the resources.
            using (var tbqStream = new MemoryStream(reader.ReadBytes(datasize)))
            using (var tbqReader = new BinaryReader(tbqStream, TBCCommons.TBC_ENCODE))
            {
                do
                {
                    // Each record is a size-prefixed block of text lines. A zero-byte payload
                    // fails on this first size read, because the loop always runs at least once.
                    int blksize = ReadDataSize(tbqReader);
                    using (var blockStream = new MemoryStream(tbqReader.ReadBytes(blksize)))
                    using (var blockReader = new StreamReader(blockStream, TBCCommons.TBC_ENCODE))
                    {
                        List<string> vals = new List<string>();
                        while (!blockReader.EndOfStream)
                        {
                            // Lines are kept in order. The initializer below needs at least 13 of
                            // them, and fewer cause an exception that ParsingHeader reports as
                            // code 200.
                            vals.Add(blockReader.ReadLine());
                        }

                        // .NET側でのみ使用するプロパティは.csvファイルに出力してないため読み込みしない
                        FileSequence fseq = new FileSequence
                        {
                            Number = int.Parse(vals[0]),
                            BackgroundName = vals[1],
                            ControlName = vals[2],
                            DrawingName = vals[3],
                            AudioName = vals[4],
                            DisplaySize = GetDisplaySize(vals[5]),
                            ShowTime = int.Parse(vals[6]),
                            Type = (BlockCategory)byte.Parse(vals[7]),
                            ChapterName = vals[8],
                            LinkName = vals[9],
                            LinkAddress = vals[10],
                            AnswerRects = GetAnswerRects(vals[11]),
                            AnswerGroups = GetAnswerGroups(vals[12])
                        };
                        finfoList.Add(fseq);
                    }
                } while (tbqReader.PeekChar() > -1);
            }
            return finfoList;
        }

        /// <summary>
        /// .mp3ファイルの再生時間を取得します。
        /// </summary>
        /// <returns>取得できなかった場合は原則的に「0」を取得します。稀に「NaN」を取得する場合があるため、「0」に置き換えます。</returns>
        private IList<TimeSpan> GetMp3Duration()
        {
            List<TimeSpan> dlist = new List<TimeSpan>();
            // One entry is produced per audio region, in block order, so the list length always
            // matches audioResources.
            foreach (DataArea audioResource in audioResources)
            {
                try
                {
                    // 再生可能時間の取得
                    byte[] workfile = new byte[audioResource.Length];
                    RawStream.Seek(audioResource.Position, SeekOrigin.Begin);
                    RawStream.Read(workfile, 0, audioResource.Length);
                    double milsec = AudioManager.GetMp3DurationTime(workfile);

                    // 場合によって「NaN」が取得できる場合のため
                    if (double.IsNaN(milsec))
                    {
                        // A NaN result is stored as zero, the same value used for failures.
                        dlist.Add(TimeSpan.Zero);
                    }
                    else
                    {
                        dlist.Add(TimeSpan.FromMilliseconds(milsec));
                    }
                }
                catch (Exception e)
                {
                    // Failures are written to the console and recorded as zero, so one bad block
                    // does not stop the scan.
                    Console.WriteLine(e.Message);
                    dlist.Add(TimeSpan.Zero);
                }
            }
            return dlist;
        }

        /// <summary>
        /// 画面サイズを取得します。
        /// </summary>
        /// <param name="dispsize">画面サイズデータ</param>
        /// <returns>有効なデータの場合はsize構造体を返却 無効な場合は empty を返却</returns>
        private static Size GetDisplaySize(string dispsize)
        {
            if (string.IsNullOrEmpty(dispsize))
            {
                return Size.Empty;
            }
            // Expects "width-height"; for example "1024-768" gives a Size of 1024 by 768, with
            // both parts parsed as integers.
            string[] workFile = dispsize.Split('-');
            return new Size(int.Parse(workFile[0]), int.Parse(workFile[1]));
        }

        /// <summary>
        /// 回答領域情報を取得します。
        /// </summary>
        /// <param name="areacsv">回答領域情報にとなる文字列情報</param>
        /// <returns>有効なデータの場合はList型 無効な場合は null を返却</returns>
        private static IList<Rect> GetAnswerRects(string areacsv)
        {
            if (string.IsNullOrEmpty(areacsv))
            {
                return null;
            }
            List<Rect> rlist = new List<Rect>();
            // Areas are comma-separated, and each holds four dash-separated numbers.
            string[] areas = areacsv.Split(',');
            foreach (string item in areas)
            {
                // "10-20-110-70" becomes a Rect from (10,20) to (110,70), width 100 and height 50.
                // Rect orders the two corners itself, so swapped coordinates give the same
                // rectangle.
                string[] coords = item.Split('-');
                // 開始X-開始Y-終了X-終了Y
                rlist.Add(new Rect(new Point(double.Parse(coords[0]), double.Parse(coords[1])),
                    new Point(double.Parse(coords[2]), double.Parse(coords[3]))));
            }
            return rlist;
        }

        private static IList<IList<int>> GetAnswerGroups(string bgrpcsv)
        {
            if (string.IsNullOrEmpty(bgrpcsv))
            {
                return null;
            }

            List<IList<int>> frames = new List<IList<int>>();
            // Groups are comma-separated and members dash-separated, so "0-1,2" gives two groups,
            // [0, 1] and [2].
            string[] groups = bgrpcsv.Split(',');
            foreach (string item in groups)
            {
                string[] blocks = item.Split('-');
                frames.Add(blocks.Select(blk => int.Parse(blk)).ToList());
            }
            return frames;
        }

        /// <summary>
        /// 引数のバイナリデータのバイトオーダーをビックエンディアンからリトルエンディアンに変換します。
        /// </summary>
        private static byte[] Reverse(byte[] bytes)
        {
            // Reverses the byte order. With BitConverter on a little-endian host, this turns
            // big-endian data into native values and back.
            return bytes.Reverse().ToArray();
        }

        internal static IList<BackControlDataFrame> DeserializeBCD(byte[] controldata)
        {
            List<BackControlDataFrame> cdlist = new List<BackControlDataFrame>();
            using (var cdstrm = new MemoryStream(controldata))
            using (var cdread = new BinaryReader(cdstrm, Encoding.ASCII))
            {
                // Reads frames until the data runs out. Each frame is 17 bytes: a 4-byte record
                // time, a 1-byte event, 2-byte left and top, and 4-byte scale and play time, each
                // multi-byte field stored big-endian.
                while (cdread.PeekChar() > -1)
                {
                    // 1着信分の通知情報
                    BackControlDataFrame cdframe = new BackControlDataFrame
                    {
                        RecordTime = BitConverter.ToInt32(Reverse(cdread.ReadBytes(4)), 0),
                        Event = cdread.ReadByte(),
                        Left = BitConverter.ToUInt16(Reverse(cdread.ReadBytes(2)), 0),
                        Top = BitConverter.ToUInt16(Reverse(cdread.ReadBytes(2)), 0),
                        Scale = BitConverter.ToInt32(Reverse(cdread.ReadBytes(4)), 0),
                        PlayTime = BitConverter.ToInt32(Reverse(cdread.ReadBytes(4)), 0)
                    };
                    cdlist.Add(cdframe);
                }
            }
            
            return cdlist;
        }

        internal static Stream SerializeBCD(IList<BackControlDataFrame> bcdlist)
        {
            MemoryStream bcdstream = new MemoryStream();
            using (var bcdwrite = new BinaryWriter(bcdstream, Encoding.ASCII, true))
            {
                foreach (BackControlDataFrame bcd in bcdlist)
                {
                    // Writes the fields in the order DeserializeBCD reads them, reversing each
                    // multi-byte value to big-endian.
                    bcdwrite.Write(Reverse(BitConverter.GetBytes(bcd.RecordTime)));
                    bcdwrite.Write(bcd.Event);
                    bcdwrite.Write(Reverse(BitConverter.GetBytes(bcd.Left)));
                    bcdwrite.Write(Reverse(BitConverter.GetBytes(bcd.Top)));
                    // Scale is cast to int before conversion so four bytes are written, matching
                    // the four DeserializeBCD reads.
                    bcdwrite.Write(Reverse(BitConverter.GetBytes((int)bcd.Scale)));
                    bcdwrite.Write(Reverse(BitConverter.GetBytes(bcd.PlayTime)));
                }
            }
            // leaveOpen keeps the stream usable after the writer is disposed, and it is rewound so
            // the caller reads from the start.
            bcdstream.Position = 0;
            return bcdstream;
        }

        internal static IList<PenMoveDataFrame> DeserializePMD(byte[] drawdata)
        {
            List<PenMoveDataFrame> pmdlist = new List<PenMoveDataFrame>();
            using (var pmdstrm = new MemoryStream(drawdata))
            using (var pmdread = new BinaryReader(pmdstrm, Encoding.ASCII))
            {
                // Unlike control frames, pen-move fields are read in BinaryReader's little-endian
                // order. Each frame is 20 bytes, split 4, 2, 2, 4, 2, 2, 1, 2 and 1 in
                // constructor-argument order.
                while (pmdread.PeekChar() > -1)
                {
                    // 1着信分の通知情報
                    PenMoveDataFrame penframe = new PenMoveDataFrame(pmdread.ReadInt32(), pmdread.ReadUInt16(),
                        pmdread.ReadUInt16(), pmdread.ReadInt32(), pmdread.ReadUInt16(), pmdread.ReadUInt16(),
                        pmdread.ReadByte(), pmdread.ReadUInt16(), pmdread.ReadByte());
                    pmdlist.Add(penframe);
                }
            }
            
            return pmdlist;
        }

        internal static Stream SerializePMD(IList<PenMoveDataFrame> pmdlist)
        {
            MemoryStream pmdstream = new MemoryStream();
            using (var pmdwrite = new BinaryWriter(pmdstream, Encoding.ASCII, true))
            {
                foreach (PenMoveDataFrame pmd in pmdlist)
                {
                    // Writes the properties in the order DeserializePMD passes them to the
                    // constructor, without byte reversal.
                    pmdwrite.Write(pmd.Time);
                    pmdwrite.Write(pmd.X);
                    pmdwrite.Write(pmd.Y);
                    pmdwrite.Write(pmd.Color);
                    pmdwrite.Write(pmd.Width);
                    pmdwrite.Write(pmd.Height);
                    pmdwrite.Write(pmd.Shape);
                    pmdwrite.Write(pmd.Cursor);
                    pmdwrite.Write(pmd.State);
                }
            }
            // Rewound for the caller, as in SerializeBCD.
            pmdstream.Position = 0;
            return pmdstream;
        }
        #endregion

        #region IDisposable メンバー

        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if(RawStream != null)
                {
                    // Once the stream is disposed, the region getters can no longer read from it
                    // and MemoryStream throws ObjectDisposedException on Seek.
                    RawStream.Close();
                    RawStream.Dispose();
                }

                if(backgroundResources != null)
                {
                    backgroundResources.Clear();
                }

                if (controlResources != null)
                {
                    controlResources.Clear();
                }

                if (drawingResources != null)
                {
                    drawingResources.Clear();
                }

                if (audioResources != null)
                {
                    audioResources.Clear();
                }

                if (sequenceList != null)
                {
                    sequenceList.Clear();
                }
            }
            disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
