/*
 * Replays a recorded list of control frames onto a WPF ScrollViewer and MediaElement so the screen
 * matches a given point in a recording. Each frame carries an event, a recording time, a media
 * play time and scroll offsets. The time-based entry points find the frame in effect at a
 * recording time, then move the scroll view and set the media position and play state from that
 * frame. Seek frames take their play state from the nearest earlier play, pause or stop frame.
 * LastIndex and LastPlayState persist across calls, so the range methods skip a frame already
 * applied and callers can read the last restored state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Controls;

namespace BrariRel.Contents.Decode
{
    using BrariRelCodec.BrariRel.Contents.Data;

    /// <summary>
    /// BrariRel Control Data 操作クラス
    /// </summary>
    public class TBCOperator
    {
        /// <summary>
        /// 操作データリスト
        /// </summary>
        public IList<BackControlDataFrame> BcdList { get; private set; }

        /// <summary>
        /// 操作データリスト(格納数)
        /// </summary>
        public int BcdCount { get; private set; }

        /// <summary>
        /// 最後の操作データインデックス
        /// </summary>
        public int LastIndex { get; private set; }

        /// <summary>
        /// 最後の再生情報
        /// </summary>
        public BCE_TYPE LastPlayState { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="bcdlist">Control Dataリスト</param>
        public TBCOperator(IList<BackControlDataFrame> bcdlist)
        {
            BcdList = bcdlist;
            // Count is read once here, so the frame searches below keep using this size; a null
            // list throws at this line.
            BcdCount = bcdlist.Count;
            // LastIndex starts at 0, so a first OperationRange call with index 0 is skipped as
            // already applied, and a first OperationRangeMilli that resolves to frame 0 is skipped
            // unless isseek is true.
            LastIndex = 0;
            LastPlayState = BCE_TYPE.BC_NONE;
        }

        /// <summary>
        /// 最後の再生位置を取得する
        /// ※レポート再生位置出力文字列化用
        /// </summary>
        /// <param name="bcdlist">Control Dataリスト</param>
        /// <param name="rectime">レコーディング時間(milliscends)</param>
        /// <returns>最後の再生位置</returns>
        public static int GetFinalPosition(IList<BackControlDataFrame> bcdlist, int rectime)
        {
            // A null or empty list gives 0 before any frame is read.
            if (bcdlist == null || bcdlist.Count == 0) { return 0; }

            // Only the last frame decides the result; earlier frames are consulted only when it is
            // a seek.
            var bcf = bcdlist[bcdlist.Count - 1];
            BCE_TYPE vop = (BCE_TYPE)bcf.Event;
            switch (vop)
            {
                case BCE_TYPE.VC_PLAY: {
                        // Playback continues after the last frame. For example, PlayTime 5000,
                        // RecordTime 2000 and rectime 3500 give 5000 + 1500 = 6500 ms. A rectime
                        // before RecordTime is clamped, so the result never falls below PlayTime.
                        var diff = Math.Max(rectime - bcf.RecordTime, 0);
                        return bcf.PlayTime + diff;
                    }
                case BCE_TYPE.VC_PAUSE:
                    return bcf.PlayTime;
                case BCE_TYPE.VC_STOP:
                    // A stop rewinds, matching RestoreOperation, which sets the media position to
                    // zero for stop.
                    return 0;
                case BCE_TYPE.VC_SEEK: {
                        // Walks back from the frame before the seek to the nearest play, pause or
                        // stop frame, passing over other seeks and scroll frames. A play keeps
                        // advancing from the seek's PlayTime, while a pause or stop leaves the
                        // seek's PlayTime as is.
                        for (var ofs = bcdlist.Count - 2; ofs >= 0; ofs--)
                        {
                            BackControlDataFrame bcf2 = bcdlist[ofs];
                            if (VideoEventOtherSeek(bcf2))
                            {
                                vop = (BCE_TYPE)bcf2.Event;
                                switch (vop)
                                {
                                    case BCE_TYPE.VC_PLAY:
                                        var diff = Math.Max(rectime - bcf.RecordTime, 0);
                                        return bcf.PlayTime + diff;
                                    case BCE_TYPE.VC_PAUSE:
                                    case BCE_TYPE.VC_STOP:
                                        return bcf.PlayTime;
                                }
                            }
                        }
                        // With no earlier play, pause or stop frame, the seek target itself is the
                        // result.
                        return bcf.PlayTime;
                    }
                default:
                    // -1 marks a last frame that is none of play, pause, stop or seek, such as
                    // BC_NONE or one of the IC_ scroll moves.
                    return -1;
            }
        }

        /// <summary>
        /// 記録前の再生位置を取得する
        /// </summary>
        /// <param name="bcdlist">Control Dataリスト</param>
        /// <returns>記録前の再生位置</returns>
        public static int GetPrePosition(IList<BackControlDataFrame> bcdlist)
        {
            if (bcdlist == null || bcdlist.Count == 0) { return 0; }

            int pos = 0;
            // Keeps the PlayTime of the last frame in the leading run whose RecordTime is 0 or
            // less. For example, RecordTimes [0, 0, 500] with PlayTimes [0, 4000, 4200] give 4000.
            // If the first frame already has a RecordTime above 0, the result stays 0.
            for (int i = 0; i < bcdlist.Count; i++)
            {
                var bcf = bcdlist[i];
                if (bcf.RecordTime > 0) { break; }
                pos = bcf.PlayTime;
            }
            return pos;
        }

        /// <summary>
        /// 最後の再生位置を取得する
        /// </summary>
        /// <param name="rectime">レコーディング時間(milliscends)</param>
        /// <returns>最後の再生位置</returns>
        public int GetFinalPosition(int rectime)
        {
            return GetFinalPosition(BcdList, rectime);
        }

        /// <summary>
        /// 再生出力(事前前処理)
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        public void PreOperation(ScrollViewer scroll, MediaElement media)
        {
            if (BcdList == null || BcdList.Count == 0) { return; }

            int top_pos = 0;
            // Counts the leading frames with RecordTime 0 or less; these are replayed in order
            // through Operation, so later frames overwrite the positions set by earlier ones.
            for (int i = 0; i < BcdList.Count; i++)
            {
                if (BcdList[i].RecordTime > 0) { break; }
                top_pos++;
            }

            List<BackControlDataFrame> prelist = BcdList.Take(top_pos).ToList();
            Operation(scroll, media, prelist);
        }

        /// <summary>
        /// 画面出力操作実行(milliscends)
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        /// <param name="current">現在のrectime</param>
        /// <param name="isseek">Seekフラグ</param>
        public void OperationRangeMilli(ScrollViewer scroll, MediaElement media, int current, bool isseek)
        {
            if (BcdList == null || BcdList.Count == 0) { return; }

            int index = -1;
            // Finds the frame in effect at current: the first frame whose RecordTime equals
            // current, or else the frame just before the first one whose RecordTime exceeds
            // current, clamped to 0. With RecordTimes [0, 1000, 3000], current 2000 gives 1,
            // current 3000 gives 2, and current -5 gives 0. This picks the intended frame only
            // when RecordTime ascends through the list.
            for (int j = 0; j < BcdCount; j++)
            {
                if (index < 0)
                {
                    if (BcdList[j].RecordTime == current) { index = j; }
                    else if (BcdList[j].RecordTime > current) { index = Math.Max((j - 1), 0); }
                }

                if (index >= 0) { break; }
            }
            // When no frame is at or after current, current is past the last frame, so the last
            // frame is used; current 5000 in the example above gives 2.
            if (index < 0) { index = BcdCount - 1; }

            // Skips the restore when the same frame was applied last time, unless isseek forces a
            // repeat so that the media position is recomputed for the new time.
            if (index >= BcdCount || (LastIndex == index && !isseek)) { return; }

            // On a seek, isplaystate is false, so the position is set but Play, Pause and Stop are
            // not called. LastIndex is updated only after the restore.
            RestoreOperation(scroll, media, index, current, !isseek); LastIndex = index;
        }

        /// <summary>
        /// 画面出力操作実行(milliscends)
        /// </summary>
        /// <param name="current">現在のrectime</param>
        /// <returns>操作データ</returns>
        public BackControlDataFrame OperationRangeMilli(int current)
        {
            // Uses the same frame search as the control-driving overload, but always restores. It
            // records LastIndex and returns the frame with its play time adjusted to current
            // instead of moving any control.
            int index = -1;
            for (int j = 0; j < BcdCount; j++)
            {
                if (index < 0)
                {
                    if (BcdList[j].RecordTime == current) { index = j; }
                    else if (BcdList[j].RecordTime > current) { index = Math.Max((j - 1), 0); }
                }

                if (index >= 0) { break; }
            }
            if (index < 0) { index = BcdCount - 1; }

            LastIndex = index;

            return RestoreOperation(index, current);
        }

        /// <summary>
        /// 指定データリストの表示操作(戻し)
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        /// <param name="opelist">データリスト</param>
        private void Operation(ScrollViewer scroll, MediaElement media, IList<BackControlDataFrame> opelist)
        {
            // Applies frames in list order, so the last media frame sets the final position. Play,
            // Pause and Stop are never called, and seeks and scroll frames leave LastPlayState
            // unchanged. scroll and media must be non-null whenever a matching frame appears.
            foreach (var ope in opelist)
            {
                switch ((BCE_TYPE)(ope.Event))
                {
                    case BCE_TYPE.BC_NONE: break;
                    case BCE_TYPE.VC_PLAY:
                    case BCE_TYPE.VC_PAUSE:
                    case BCE_TYPE.VC_STOP: {
                            media.Position = TimeSpan.FromMilliseconds(ope.PlayTime);
                            LastPlayState = (BCE_TYPE)(ope.Event);
                        }
                        break;
                    case BCE_TYPE.VC_SEEK: {
                            media.Position = TimeSpan.FromMilliseconds(ope.PlayTime);
                        }
                        break;
                    case BCE_TYPE.IC_STMOVE:
                    case BCE_TYPE.IC_MOVEING:
                    case BCE_TYPE.IC_ENMOVE: {
                            scroll.ScrollToHorizontalOffset(ope.Left);
                            scroll.ScrollToVerticalOffset(ope.Top);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 出力操作実行(milliscends)
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        /// <param name="index">Control Data(Index)</param>
        /// <param name="rectime">記録時間(milliscends)</param>
        /// <param name="isplaystate">再生状態再現フラグ</param>
        private void RestoreOperation(ScrollViewer scroll, MediaElement media, int index, int rectime, bool isplaystate)
        {
            // ストア可能データ
            BackControlDataFrame bcf = BcdList[index];

            // スクロール再生
            if (scroll != null)
            {
                // The chosen frame's scroll offsets are applied whatever its event type.
                scroll.ScrollToHorizontalOffset(bcf.Left);
                scroll.ScrollToVerticalOffset(bcf.Top);
            }

            // Without a media element, only the scroll position is restored.
            if (media == null) { return; }

            // 再生状態
            BCE_TYPE eid = (BCE_TYPE)(bcf.Event);
            // Frames other than play, pause, stop and seek leave both the media and LastPlayState
            // as they were.
            switch (eid)
            {
                case BCE_TYPE.VC_PLAY: {
                        // Media keeps running after a play frame, so the recording time elapsed
                        // since the frame is added, as in GetFinalPosition.
                        var diff = Math.Max(rectime - bcf.RecordTime, 0);
                        media.Position = TimeSpan.FromMilliseconds(bcf.PlayTime + diff);
                        Console.WriteLine("Play posi : {0}", media.Position);
                        LastPlayState = eid;
                        if (isplaystate) { media.Play(); }
                    }
                    break;
                case BCE_TYPE.VC_PAUSE: {
                        media.Position = TimeSpan.FromMilliseconds(bcf.PlayTime);
                        Console.WriteLine("Pause posi : {0}", media.Position);
                        LastPlayState = eid;
                        if (isplaystate) { media.Pause(); }
                    }
                    break;
                case BCE_TYPE.VC_STOP: {
                        // A stop always resets to the start, ignoring the frame's PlayTime.
                        media.Position = TimeSpan.Zero;
                        LastPlayState = eid;
                        if (isplaystate) { media.Stop(); }
                    }
                    break;
                case BCE_TYPE.VC_SEEK: {
                        // A seek frame has no play state of its own, so GetCurrentPlayInfo
                        // supplies the position and the state of the nearest earlier play, pause
                        // or stop frame. When no such frame exists, the state is VC_SEEK and no
                        // Play, Pause or Stop call follows.
                        Tuple<TimeSpan, BCE_TYPE> posinfo = GetCurrentPlayInfo(index, rectime);
                        media.Position = posinfo.Item1;
                        LastPlayState = posinfo.Item2;
                        if (isplaystate) {
                            switch (posinfo.Item2) {
                                case BCE_TYPE.VC_PLAY:
                                    media.Play();
                                    break;
                                case BCE_TYPE.VC_PAUSE:
                                    media.Pause();
                                    break;
                                case BCE_TYPE.VC_STOP:
                                    media.Stop();
                                    break;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 操作情報(milliscends)
        /// </summary>
        /// <param name="index">Control Data(Index)</param>
        /// <param name="rectime">記録時間(milliscends)</param>
        /// <returns>操作データ</returns>
        private BackControlDataFrame RestoreOperation(int index, int rectime)
        {
            // ストア可能データ
            BackControlDataFrame bcf = BcdList[index];

            // 再生状態
            BCE_TYPE eid = (BCE_TYPE)(bcf.Event);
            // Mirrors the control-driving overload but writes the computed time into the frame's
            // PlayTime instead of a MediaElement. A play adds the elapsed time (PlayTime 5000,
            // RecordTime 2000 and rectime 3500 give 6500). A stop sets 0, a pause keeps the value,
            // and a seek takes the GetCurrentPlayInfo result truncated to whole milliseconds.
            switch (eid)
            {
                case BCE_TYPE.VC_PLAY: {
                        var diff = Math.Max(rectime - bcf.RecordTime, 0);
                        bcf.PlayTime += diff; LastPlayState = eid;
                    }
                    break;
                case BCE_TYPE.VC_PAUSE: {
                        LastPlayState = eid;
                    }
                    break;
                case BCE_TYPE.VC_STOP: {
                        bcf.PlayTime = 0; LastPlayState = eid;
                    }
                    break;
                case BCE_TYPE.VC_SEEK: {
                        Tuple<TimeSpan, BCE_TYPE> posinfo = GetCurrentPlayInfo(index, rectime);
                        bcf.PlayTime = (int)(posinfo.Item1.TotalMilliseconds);
                        LastPlayState = posinfo.Item2;
                    }
                    break;
            }

            return bcf;
        }

        /// <summary>
        /// 現在の再生情報を返す
        /// ※video seek event専用
        /// </summary>
        /// <param name="index">event(Control Data(Index))</param>
        /// <param name="crectime">記録時間(milliscends)</param>
        /// <returns>再生時間と再生状態</returns>
        private Tuple<TimeSpan, BCE_TYPE> GetCurrentPlayInfo(int index, int crectime)
        {
            BackControlDataFrame vc_seek = BcdList[index];

            // Scans backwards from the frame before the seek; only play, pause and stop frames end
            // the scan. The position always starts from the seek frame's PlayTime, and for a play
            // it advances by the time elapsed since the seek's RecordTime. For example, a seek
            // with PlayTime 8000 at RecordTime 4000 and crectime 4500 gives 8500 ms.
            for (int ofs = index - 1; ofs >= 0; ofs--)
            {
                BackControlDataFrame vc = BcdList[ofs];
                switch ((BCE_TYPE)(vc.Event))
                {
                    case BCE_TYPE.VC_PLAY: {
                            var diff = Math.Max(crectime - vc_seek.RecordTime, 0);
                            return new Tuple<TimeSpan, BCE_TYPE>(TimeSpan.FromMilliseconds(vc_seek.PlayTime + diff), (BCE_TYPE)(vc.Event));
                        }
                    case BCE_TYPE.VC_PAUSE:
                    case BCE_TYPE.VC_STOP:
                        return new Tuple<TimeSpan, BCE_TYPE>(TimeSpan.FromMilliseconds(vc_seek.PlayTime), (BCE_TYPE)(vc.Event));
                }
            }
            // With no earlier play, pause or stop frame, the seek's own PlayTime and its VC_SEEK
            // event are returned.
            return new Tuple<TimeSpan, BCE_TYPE>(TimeSpan.FromMilliseconds(vc_seek.PlayTime), (BCE_TYPE)(vc_seek.Event));
        }

        /// <summary>
        /// 画面出力操作実行(all)
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        /// <param name="rectime">記録時間(milliscends)</param>
        /// <param name="isplaystate">再生状態再現フラグ</param>
        public void OperationAll(ScrollViewer scroll, MediaElement media, int rectime, bool isplaystate)
        {
            // An empty list is skipped because RestoreFinalOperation reads the last frame
            // unconditionally.
            if (BcdCount == 0) { return; }
            RestoreFinalOperation(scroll, media, BcdList, rectime, isplaystate);
        }

        /// <summary>
        /// 画面出力操作実行
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        /// <param name="current">現在位置</param>
        public void OperationRange(ScrollViewer scroll, MediaElement media, int current)
        {
            // Here current is a frame index, not a time. An index equal to the last one applied,
            // or one at or past the end, is ignored.
            if (LastIndex == current || current >= BcdCount) { return; }

            // The play state is always reproduced. This overload uses the frame's PlayTime as is,
            // with no elapsed-time adjustment, and leaves LastPlayState unchanged.
            RestoreOperation(scroll, media, BcdList[current], true); LastIndex = current;
        }

        /// <summary>
        /// 指定データリストの最終位置表示操作
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        /// <param name="bcdlist">データリスト</param>
        /// <param name="rectime">記録時間(milliscends)</param>
        /// <param name="isplaystate">再生状態再現フラグ</param>
        private void RestoreFinalOperation(ScrollViewer scroll, MediaElement media, IList<BackControlDataFrame> bcdlist, int rectime, bool isplaystate)
        {
            // Only the last frame's scroll offsets and event are used. Its media position comes
            // from GetFinalPosition, so a trailing play advances to rectime.
            BackControlDataFrame bcf = bcdlist[bcdlist.Count - 1];

            if (scroll != null)
            {
                scroll.ScrollToHorizontalOffset(bcf.Left);
                scroll.ScrollToVerticalOffset(bcf.Top);
            }

            if (media != null)
            {
                int pos = GetFinalPosition(bcdlist, rectime);
                media.Position = TimeSpan.FromMilliseconds(pos);

                if (isplaystate) {
                    // A trailing seek sets only the position, with no Play, Pause or Stop call,
                    // and LastPlayState is not changed anywhere in this method.
                    switch ((BCE_TYPE)(bcf.Event)) {
                        case BCE_TYPE.VC_PLAY:
                            media.Play();
                            break;
                        case BCE_TYPE.VC_PAUSE:
                            media.Pause();
                            break;
                        case BCE_TYPE.VC_STOP:
                            media.Stop();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 操作情報の表示操作
        /// </summary>
        /// <param name="scroll">スクロールビューア</param>
        /// <param name="media">メディア再生情報</param>
        /// <param name="operation">操作情報</param>
        /// <param name="isplaystate">再生状態再現フラグ</param>
        private void RestoreOperation(ScrollViewer scroll, MediaElement media, BackControlDataFrame operation, bool isplaystate)
        {
            if (scroll != null)
            {
                scroll.ScrollToHorizontalOffset(operation.Left);
                scroll.ScrollToVerticalOffset(operation.Top);
            }

            if (media != null)
            {
                // Seek frames set the position only and make no play-state call, so the media
                // keeps whatever state it had.
                switch ((BCE_TYPE)(operation.Event))
                {
                    case BCE_TYPE.VC_PLAY: {
                            media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                            if (isplaystate) { media.Play(); }
                        }
                        break;
                    case BCE_TYPE.VC_PAUSE: {
                            media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                            if (isplaystate) { media.Pause(); }
                        }
                        break;
                    case BCE_TYPE.VC_STOP: {
                            media.Position = TimeSpan.Zero;
                            if (isplaystate) { media.Stop(); }
                        }
                        break;
                    case BCE_TYPE.VC_SEEK: {
                            media.Position = TimeSpan.FromMilliseconds(operation.PlayTime);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// video event(other)seek
        /// </summary>
        /// <param name="operation">control data</param>
        /// <returns>true:other seek, false:seek</returns>
        private static bool VideoEventOtherSeek(BackControlDataFrame operation)
        {
            // Play, pause and stop are the frames that carry a play state; GetFinalPosition uses
            // this test to pass over seeks and other frames when walking back.
            switch ((BCE_TYPE)(operation.Event))
            {
                case BCE_TYPE.VC_PLAY:
                case BCE_TYPE.VC_PAUSE:
                case BCE_TYPE.VC_STOP: return true;
                default: return false;
            }
        }
    }
}
