namespace BrariRel.Contents.Data
{
    /// <summary>
    /// ペンの形状(描画データの1バイト)
    /// </summary>
    public enum PF_TYPE : byte
    {
        /// <summary>フリーハンド</summary>
        Free = 1,
        /// <summary>マーカー</summary>
        Marker,
        /// <summary>ハイライト</summary>
        Highlight,
        /// <summary>直線</summary>
        Straight,
        /// <summary>二重線</summary>
        Double,
        /// <summary>点線</summary>
        Dotted,
        /// <summary>波線</summary>
        Wavy,
        /// <summary>矩形</summary>
        Rect,
        /// <summary>塗りつぶし矩形</summary>
        RectFill,
        /// <summary>円</summary>
        Circle,
        /// <summary>塗りつぶし円</summary>
        CircleFill,
        /// <summary>極小消しゴム</summary>
        ExsmallEraser,
        /// <summary>消しゴム</summary>
        Eraser,
        /// <summary>範囲消去</summary>
        RectErase,
        /// <summary>全消去</summary>
        EraseAll
    }

    /// <summary>
    /// カーソルの種類(描画データの1バイト)
    /// </summary>
    public enum PC_TYPE : byte
    {
        /// <summary>マジック</summary>
        Magic = 1,
        /// <summary>チョーク</summary>
        Chalk,
        /// <summary>矢印</summary>
        Arrow
    }
}
