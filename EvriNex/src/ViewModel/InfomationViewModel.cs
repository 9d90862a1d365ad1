/*
 * Exposes details of one loaded file and eight feature marks as bindable properties for an
 * information view. Either InfomationLoaded overload reads a reader object and fills the title,
 * size in KB, total duration and block count with pause positions. It then hides every mark and
 * shows those whose flag on the reader is true. The TBCFileReader overload follows the same steps
 * but sets only six of the marks.
 */
using BrariRel;
using BrariRel.Contents.Decode;
using BrariRel.Decode;
using System.IO;
using System.Linq;
using System.Windows;

namespace EvriNex.ViewModel
{
    class InfomationViewModel : ViewModelBase
    {
        #region プロパティ… 読込/設定
        /// <summary>
        /// Each property setter here and below raises PropertyChanged even when the value is
        /// unchanged; the name string must match the property name exactly for bindings to refresh.
        /// </summary>
        public string InfoTitle
        {
            get { return _infotitle; }
            set
            {
                _infotitle = value;
                RaisePropertyChanged("InfoTitle");
            }
        }
        public string InfoSize
        {
            get { return _infosize; }
            set
            {
                _infosize = value;
                RaisePropertyChanged("InfoSize");
            }
        }
        public string InfoTime
        {
            get { return _infotime; }
            set
            {
                _infotime = value;
                RaisePropertyChanged("InfoTime");
            }
        }
        public string InfoNumber
        {
            get { return _infonumber; }
            set
            {
                _infonumber = value;
                RaisePropertyChanged("InfoNumber");
            }
        }
        public Visibility FuncPassVisible
        {
            get { return _funcpassvisible; }
            set
            {
                _funcpassvisible = value;
                RaisePropertyChanged("FuncPassVisible");
            }
        }
        public Visibility FuncPeriodVisible
        {
            get { return _funcperiodvisible; }
            set
            {
                _funcperiodvisible = value;
                RaisePropertyChanged("FuncPeriodVisible");
            }
        }
        public Visibility FuncChapVisible
        {
            get { return _funcchapvisible; }
            set
            {
                _funcchapvisible = value;
                RaisePropertyChanged("FuncChapVisible");
            }
        }
        public Visibility FuncMemVisible
        {
            get { return _funcmemvisible; }
            set
            {
                _funcmemvisible = value;
                RaisePropertyChanged("FuncMemVisible");
            }
        }
        public Visibility FuncLastVisible
        {
            get { return _funclastvisible; }
            set
            {
                _funclastvisible = value;
                RaisePropertyChanged("FuncLastVisible");
            }
        }
        public Visibility FuncReferVisible
        {
            get { return _funcrefervisible; }
            set
            {
                _funcrefervisible = value;
                RaisePropertyChanged("FuncReferVisible");
            }
        }
        public Visibility FuncSpeedVisible
        {
            get { return _funcspeedvisible; }
            set
            {
                _funcspeedvisible = value;
                RaisePropertyChanged("FuncSpeedVisible");
            }
        }
        public Visibility FuncPlayVisible
        {
            get { return _funcplayvisible; }
            set
            {
                _funcplayvisible = value;
                RaisePropertyChanged("FuncPlayVisible");
            }
        }
        #endregion

        #region メンバ
        /// <summary>
        /// Empty strings mean the bound text shows blank until the first successful load.
        /// </summary>
        private string _infotitle = string.Empty;
        private string _infosize = string.Empty;
        private string _infotime = string.Empty;
        private string _infonumber = string.Empty;
        /// <summary>
        /// Feature marks start Hidden, which keeps their layout space. Each load hides them all
        /// again before it shows the ones the file has.
        /// </summary>
        private Visibility _funcpassvisible = Visibility.Hidden;
        private Visibility _funcperiodvisible = Visibility.Hidden;
        private Visibility _funcchapvisible = Visibility.Hidden;
        private Visibility _funcmemvisible = Visibility.Hidden;
        private Visibility _funclastvisible = Visibility.Hidden;
        private Visibility _funcrefervisible = Visibility.Hidden;
        private Visibility _funcspeedvisible = Visibility.Hidden;
        private Visibility _funcplayvisible = Visibility.Hidden;
        #endregion

        /// <summary>
        /// コンストラクタ（デフォルト）
        /// </summary>
        public InfomationViewModel() : base()
        {

        }

        /// <summary>
        /// ファイル情報 の読み込み処理（TBFileReader）
        /// </summary>
        public void InfomationLoaded(TBFileReader tbfile)
        {
            // A null reader returns before any property is touched, so the values from the
            // previous file stay on screen.
            if (tbfile == null)
            {
                return;
            }

            // 読み込み情報を元に各プロパティ値を設定
            //-------------------------------------------------
            this.InfoTitle = Path.GetFileName(tbfile.FilePath);
            // Length is cast to float before dividing so the fraction is kept; for example a
            // Length of 2560 gives 2.5, shown as "2.50 KB" because N2 always prints two decimals
            // with the current culture's separators.
            this.InfoSize = ((float)tbfile.Length / 1024).ToString("N2") + " KB";

            // A null duration list is shown with the text of the application resource "pptnull";
            // if that resource cannot be found, TryFindResource gives null and InfoTime becomes
            // null.
            var array = tbfile.GetDuration();
            if (array == null)
            {
                this.InfoTime = Application.Current.TryFindResource("pptnull") as string;
            }
            else
            {
                // Aggregate has no seed, so it needs at least one element; durations of 1:30 and
                // 2:45 add up to 4:15.
                var time = array.Aggregate((t1, t2) => t1.Add(t2));
                // The hh specifier prints only the hours part of the TimeSpan, so a total of 25
                // hours shows as 01:00:00 and the day is dropped.
                this.InfoTime = time.ToString(@"hh\:mm\:ss");
            }
            //-------------------------------------------------
            //---
            string text = string.Empty;
            //---
            for (int index = 0; index < tbfile.BlockCount; index++)
            {
                // Block numbers in the text are 1-based: the block at index 0 is listed as 1.
                if (tbfile.GetBlockCategory(index) == BlockCategory.Pause)
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        text += (index + 1).ToString(); // 最初のブロックはそのまま
                    }
                    else
                    {
                        text += string.Format(", {0}", index + 1); // 2つ目以降は , を付け足し
                    }
                }
            }
            // Wrapping happens only when at least one pause block was found, so a file without
            // pauses shows just the count.
            if (string.IsNullOrEmpty(text) == false)
            {
                text = string.Format(" ({0})", text); // ポーズブロックの数字 ( , 区切りの文字列) が存在すれば格納
            }
            // For example 5 blocks with pauses at indices 1 and 3 give "5 (2, 4)"; 5 blocks
            // without pauses give "5".
            this.InfoNumber = tbfile.BlockCount.ToString() + text;
            //-------------------------------------------------
            // 前のファイルの機能表示を消してから、このファイルの機能を表示する
            this.FuncPassVisible = this.FuncPeriodVisible = this.FuncChapVisible = this.FuncMemVisible = Visibility.Hidden;
            this.FuncLastVisible = this.FuncReferVisible = this.FuncSpeedVisible = this.FuncPlayVisible = Visibility.Hidden;
            // Every mark was hidden just above, so each check below only needs to switch its mark
            // on; the checks are independent and any mix of marks can be visible.
            if (tbfile.IsPassword == true)
            {
                this.FuncPassVisible = Visibility.Visible;
            }
            if (tbfile.IsPeriod == true)
            {
                this.FuncPeriodVisible = Visibility.Visible;
            }
            if (tbfile.IsChapter == true)
            {
                this.FuncChapVisible = Visibility.Visible;
            }
            if (tbfile.IsMemberOnly == true)
            {
                this.FuncMemVisible = Visibility.Visible;
            }
            if (tbfile.IsFinalScreen == true)
            {
                this.FuncLastVisible = Visibility.Visible;
            }
            if (tbfile.IsReferURL == true)
            {
                this.FuncReferVisible = Visibility.Visible;
            }
            if (tbfile.IsSpeedPlay == true)
            {
                this.FuncSpeedVisible = Visibility.Visible;
            }
            if (tbfile.IsLoopPlay == true)
            {
                this.FuncPlayVisible = Visibility.Visible;
            }
        }

        /// <summary>
        /// ファイル情報 の読み込み処理（*.tbc）
        /// </summary>
        public void InfomationLoaded(TBCFileReader tbfile)
        {
            // As in the other overload, a null reader leaves every property showing the previous
            // file.
            if (tbfile == null)
            {
                return;
            }
            //-------------------------------------------------
            this.InfoTitle = Path.GetFileName(tbfile.FilePath);
            // Same rules as the TBFileReader overload, using the equivalent members of TBCFileReader.
            this.InfoSize = ((float)tbfile.Length / 1024).ToString("N2") + " KB";

            // A null duration list again falls back to the "pptnull" resource text.
            var array = tbfile.GetDuration();
            if (array == null)
            {
                this.InfoTime = Application.Current.TryFindResource("pptnull") as string;
            }
            else
            {
                // The summed TimeSpan uses the same unseeded Aggregate, so the list needs at least
                // one element here too.
                var time = array.Aggregate((t1, t2) => t1.Add(t2));
                this.InfoTime = time.ToString(@"hh\:mm\:ss");
            }
            //-------------------------------------------------
            //---
            string text = string.Empty;
            //---
            for (int index = 0; index < tbfile.BlockCount; index++)
            {
                // Pause blocks are found by category, as in the TBFileReader overload.
                var cate = tbfile.GetBlockCategory(index);
                if (cate == BrariRel.BlockCategory.Pause)
                {
                    if (string.IsNullOrEmpty(text))
                    {
                        // The first pause number is written without a separator and later ones get
                        // a leading ", ", so the list never starts with a comma.
                        text += (index + 1).ToString(); // 最初のブロックはそのまま
                    }
                    else
                    {
                        text += string.Format(", {0}", index + 1); // 2つ目以降は , を付け足し
                    }
                }
            }
            if (string.IsNullOrEmpty(text) == false)
            {
                text = string.Format(" ({0})", text); // ポーズブロックの数字 ( , 区切りの文字列) が存在すれば格納
            }
            // The block count comes first and the pause list is appended, giving a result such as
            // "3 (1)" for three blocks with only the first one a pause.
            this.InfoNumber = tbfile.BlockCount.ToString() + text;
            //-------------------------------------------------
            // 前のファイルの機能表示を消してから、このファイルの機能を表示する
            this.FuncPassVisible = this.FuncPeriodVisible = this.FuncChapVisible = this.FuncMemVisible = Visibility.Hidden;
            this.FuncLastVisible = this.FuncReferVisible = this.FuncSpeedVisible = this.FuncPlayVisible = Visibility.Hidden;
            // The reset just above matters here too: since these checks only ever set Visible,
            // without it a mark shown for the previous file would remain.
            if (tbfile.IsPassword == true)
            {
                this.FuncPassVisible = Visibility.Visible;
            }
            if (tbfile.IsPeriod == true)
            {
                this.FuncPeriodVisible = Visibility.Visible;
            }
            if (tbfile.IsChapter == true)
            {
                this.FuncChapVisible = Visibility.Visible;
            }
            // This reader has no members-only or reference flags, so FuncMemVisible and
            // FuncReferVisible stay hidden.
            if (tbfile.IsFinalScreen == true)
            {
                this.FuncLastVisible = Visibility.Visible;
            }
            if (tbfile.IsSpeedPlay == true)
            {
                this.FuncSpeedVisible = Visibility.Visible;
            }
            if (tbfile.IsLoopPlay == true)
            {
                this.FuncPlayVisible = Visibility.Visible;
            }
        }
    }
}
