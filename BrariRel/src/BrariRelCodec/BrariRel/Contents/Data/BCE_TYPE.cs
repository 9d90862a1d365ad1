namespace BrariRelCodec.BrariRel.Contents.Data
{
    /// <summary>
    /// 背景制御イベント(制御データの1バイト)
    /// </summary>
    public enum BCE_TYPE : byte
    {
        /// <summary>なし</summary>
        BC_NONE = 0,
        /// <summary>動画再生</summary>
        VC_PLAY,
        /// <summary>動画一時停止</summary>
        VC_PAUSE,
        /// <summary>動画停止</summary>
        VC_STOP,
        /// <summary>動画シーク</summary>
        VC_SEEK,
        /// <summary>画面移動開始</summary>
        IC_STMOVE,
        /// <summary>画面移動中</summary>
        IC_MOVEING,
        /// <summary>画面移動終了</summary>
        IC_ENMOVE
    }
}
