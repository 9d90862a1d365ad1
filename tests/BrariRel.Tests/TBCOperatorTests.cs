/*
 * Checks how the operator derives playback positions from control frames of record time, event and
 * play time. One query is the position at a given recording time after the last relevant event.
 * The other is the play position set before recording starts. The event codes are declared as
 * constants.
 */
using BrariRel.Contents.Decode;
using Xunit;

namespace BrariRel.Tests
{
    public class TBCOperatorTests
    {
        private const byte Play = 1, Pause = 2, Stop = 3, Seek = 4, Move = 6;

        [Fact]
        public void FinalPositionFollowsTheLastVideoEvent()
        {
            // After a Play at record time 2000 with play time 5000, the position at 3500 is 5000 +
            // (3500 − 2000) = 6500. At 1000, before the event, it stays at 5000.
            Assert.Equal(6500, TBCOperator.GetFinalPosition(new[] { TestData.Bcd(2000, Play, 5000) }, 3500));
            Assert.Equal(5000, TBCOperator.GetFinalPosition(new[] { TestData.Bcd(2000, Play, 5000) }, 1000));
            Assert.Equal(5000, TBCOperator.GetFinalPosition(new[] { TestData.Bcd(2000, Pause, 5000) }, 3500));
            // Stop resets to 0, a Move event alone yields -1, and a null frame list yields 0.
            Assert.Equal(0, TBCOperator.GetFinalPosition(new[] { TestData.Bcd(2000, Stop, 5000) }, 3500));
            Assert.Equal(-1, TBCOperator.GetFinalPosition(new[] { TestData.Bcd(2000, Move, 5000) }, 3500));
            Assert.Equal(0, TBCOperator.GetFinalPosition(null, 3500));
        }

        [Fact]
        public void FinalPositionAfterASeekDependsOnTheEventBeforeIt()
        {
            var afterPlay = new TBCOperator(new[] { TestData.Bcd(0, Play, 0), TestData.Bcd(100, Move, 0), TestData.Bcd(4000, Seek, 20000) });
            var afterPause = new TBCOperator(new[] { TestData.Bcd(0, Pause, 0), TestData.Bcd(4000, Seek, 20000) });

            // A Seek to 20000 at 4000 that follows a Play, with the Move in between skipped, keeps
            // advancing: 20000 + (4500 − 4000) = 20500. After a Pause, or with no earlier event,
            // it stays at 20000.
            Assert.Equal(20500, afterPlay.GetFinalPosition(4500));
            Assert.Equal(20000, afterPause.GetFinalPosition(4500));
            Assert.Equal(20000, TBCOperator.GetFinalPosition(new[] { TestData.Bcd(4000, Seek, 20000) }, 4500));
        }

        [Fact]
        public void PrePositionIsThePlayTimeBeforeRecordingStarts()
        {
            // Only frames at record time 0 count, and the last of them wins, so the Seek to 700 is
            // the result. Without a time-0 frame the result is 0.
            Assert.Equal(700, TBCOperator.GetPrePosition(new[] { TestData.Bcd(0, Play, 300), TestData.Bcd(0, Seek, 700), TestData.Bcd(50, Pause, 900) }));
            Assert.Equal(0, TBCOperator.GetPrePosition(new[] { TestData.Bcd(50, Pause, 900) }));
            Assert.Equal(0, TBCOperator.GetPrePosition(null));
        }
    }
}
