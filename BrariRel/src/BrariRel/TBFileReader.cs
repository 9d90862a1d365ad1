using System;
using System.Collections.Generic;
using System.IO;

using System.Windows;

namespace BrariRel
{
    /// <summary>
    /// 抽象ファイルリーダー
    /// </summary>
    public abstract class TBFileReader
    {
        /// <summary>
        /// 最終画面
        /// </summary>
        protected DataArea finalScreen { get; set; }

        /// <summary>
        /// background
        /// </summary>
        protected IList<DataArea> backgroundResources { get; set; }

        /// <summary>
        /// control
        /// </summary>
        protected IList<DataArea> controlResources { get; set; }

        /// <summary>
        /// drawing
        /// </summary>
        protected IList<DataArea> drawingResources { get; set; }

        /// <summary>
        /// audio
        /// </summary>
        protected IList<DataArea> audioResources { get; set; }

        /////////////////////////////////
        // 共通プロパティ
        /////////////////////////////////

        /// <summary>
        /// 対象ファイルのパス
        /// </summary>
        public string FilePath { get; protected set; } = string.Empty;

        /// <summary>
        /// 元ファイルの中身
        /// </summary>
        public MemoryStream RawStream { get; protected set; }

        /// <summary>
        /// ブロック数
        /// </summary>
        public int BlockCount { get; protected set; }

        /// <summary>
        /// ファイル長
        /// </summary>
        public long Length { get; protected set; }

        /// <summary>
        /// ファイルのカテゴリ
        /// </summary>
        public Enum Category { get; protected set; }

        /// <summary>
        /// シークエンスリスト
        /// </summary>
        protected IList<FileSequence> sequenceList { get; set; }

        /// <summary>
        /// 章リスト
        /// </summary>
        protected IList<ChapterData> chapterList { get; set; }

        /// <summary>
        /// デュレーションリスト
        /// </summary>
        protected IList<TimeSpan> DurationList { get; set; }

        /// <summary>
        /// メンバーオンリー
        /// </summary>
        public virtual bool IsMemberOnly { get; protected set; }

        /// <summary>
        /// 外部参照
        /// </summary>
        public virtual bool IsReferURL { get; protected set; }

        /// <summary>
        /// 高速再生許可
        /// </summary>
        public virtual bool IsSpeedPlay { get; protected set; }

        /// <summary>
        /// ループ再生
        /// </summary>
        public virtual bool IsLoopPlay { get; protected set; }

        /// <summary>
        /// 復号要求
        /// </summary>
        public virtual bool IsPassword { get; protected set; }

        /// <summary>
        /// 管理者権限要求
        /// </summary>
        public virtual bool IsAdminPassword { get; protected set; }

        /// <summary>
        /// 公開期間
        /// </summary>
        public virtual bool IsPeriod { get; protected set; }

        /// <summary>
        /// 最終画面
        /// </summary>
        public virtual bool IsFinalScreen { get; protected set; }

        /// <summary>
        /// 章設定
        /// </summary>
        public virtual bool IsChapter { get; protected set; }

        /// <summary>
        /// 問題提起モード切り替え
        /// </summary>
        public virtual bool IsQuestionMode { get; protected set; }

        /// <summary>
        /// はやわかり
        /// </summary>
        public virtual bool IsHayawakari { get; protected set; }

        /// <summary>
        /// constructor
        /// </summary>
        public TBFileReader() { }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="filepath">対象ファイルのパス</param>
        public TBFileReader(string filepath) : this() { FilePath = filepath; }

        /// <summary>
        /// ファイル解析
        /// </summary>
        public virtual void Read() { }

        /// <summary>
        /// ファイル解析
        /// </summary>
        /// <param name="filepath">対象ファイルのパス</param>
        public virtual void Read(string filepath) { FilePath = filepath; }

        /// <summary>
        /// パスワードリストを取得する
        /// </summary>
        /// <returns>パスワード</returns>
        public abstract string GetPasswords();

        /// <summary>
        /// パスワードリストを取得する
        /// </summary>
        /// <returns>パスワード</returns>
        public abstract string GetAdminPasswords();

        /// <summary>
        /// 再生期間を取得する
        /// </summary>
        /// <returns>再生期間</returns>
        public abstract Tuple<DateTime, DateTime> GetViewablePeriod();

        /// <summary>
        /// 章設定リストを取得する
        /// </summary>
        /// <returns>章設定リスト</returns>
        public abstract IList<ChapterData> GetChapter();

        /// <summary>
        /// デュレーションリストを取得する
        /// </summary>
        /// <returns>デュレーションリスト</returns>
        public abstract IList<TimeSpan> GetDuration();

        /// <summary>
        /// 指定した背景画像を取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>背景画像のストリーム</returns>
        public abstract Stream GetBackgroundResource(int num);

        /// <summary>
        /// 指定したコントロールを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>制御情報リスト</returns>
        public abstract IList<BackControlDataFrame> GetControlResource(int num);

        /// <summary>
        /// 指定した描画データを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>ペン操作情報リスト</returns>
        public abstract IList<PenMoveDataFrame> GetDrawingResource(int num);

        /// <summary>
        /// 指定した音声ストリームを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>音声ストリーム</returns>
        public abstract Stream GetAudioResource(int num);

        /// <summary>
        /// ブロック名を取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>ブロック名</returns>
        public abstract ResourceName GetResourceName(int num);

        /// <summary>
        /// ブロックカテゴリを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>ブロックカテゴリ</returns>
        public abstract BlockCategory GetBlockCategory(int num);

        /// <summary>
        /// 指定したブロックのディスプレイサイズを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>ディスプレイ表示サイズ</returns>
        public abstract Size GetDisplaySize(int num);

        /// <summary>
        /// 表示時間を取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>表示時間</returns>
        public abstract int GetShowTime(int num);

        /// <summary>
        /// 参照URLを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>参照URL</returns>
        public abstract Tuple<string, string> GetLinkData(int num);

        /// <summary>
        /// 解答データを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>解答データ</returns>
        public abstract Tuple<IList<Rect>, IList<IList<int>>> GetAnswerData(int num);

        /// <summary>
        /// 指定した背景データを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>背景データ</returns>
        public abstract byte[] GetBackgroundData(int num);

        /// <summary>
        /// 指定したコントロールを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>コントロールデータ</returns>
        public abstract byte[] GetControlData(int num);

        /// <summary>
        /// 指定した描画データを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>描画データ</returns>
        public abstract byte[] GetDrawingData(int num);

        /// <summary>
        /// 指定した音声データを取得する
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <returns>音声データ</returns>
        public abstract byte[] GetAudioData(int num);
    }
}
