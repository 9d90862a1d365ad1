/*
 * Holds a rectangle's position and size as bindable properties, plus a list of integers that goes
 * with it. Every constructor chains to the parameterless one, so NumberList is a fresh empty list
 * unless the Rect-and-list overload replaces it.
 */
using System.Collections.Generic;
using System.Windows;

namespace EvriNex.ViewModel
{
    public class AnswersRect : ViewModelBase
    {
        #region メンバ
        /// <summary>
        /// All four coordinates start at 0, so a rectangle made with the parameterless constructor
        /// has zero size at the origin.
        /// </summary>
        private double _top = default(double);
        private double _left = default(double);
        private double _width = default(double);
        private double _height = default(double);
        #endregion

        #region プロパティ… 読み込み/設定
        /// <summary>
        /// 上座標 を読み込み/設定
        /// </summary>
        public double Top
        {
            // Each setter here and below stores the value and raises PropertyChanged with its own
            // property name, even when the value is unchanged.
            get { return _top; }
            set
            {
                _top = value;
                RaisePropertyChanged("Top");
            }
        }

        /// <summary>
        /// 左座標 を読み込み/設定
        /// </summary>
        public double Left
        {
            get { return _left; }
            set
            {
                _left = value;
                RaisePropertyChanged("Left");
            }
        }

        /// <summary>
        /// 横幅座標 を読み込み/設定
        /// </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        /// <summary>
        /// 縦幅座標 を読み込み/設定
        /// </summary>
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }
        /// <summary>
        /// 番号リスト を読み込み/設定
        /// </summary>
        public IList<int> NumberList { get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ（デフォルト）
        /// </summary>
        public AnswersRect()
        {
            // Creating the list here lets the other overloads rely on a non-null NumberList
            // without repeating the allocation.
            NumberList = new List<int>();
        }

        /// <summary>
        /// コンストラクタ（デフォルト(Rect 型指定）
        /// </summary>
        public AnswersRect(Rect rect) : this()
        {
            this.Left = rect.Left;
            this.Top = rect.Top;
            this.Width = rect.Width;
            this.Height = rect.Height;
        }

        /// <summary>
        /// コンストラクタ（指定）
        /// </summary>
        public AnswersRect(double left, double top, double width, double height) : this()
        {
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// コンストラクタ（指定）
        /// </summary>
        public AnswersRect(Rect rect, IList<int> blocks) : this(rect)
        {
            // This replaces the empty list made by the default constructor with the caller's own
            // list object, so later changes to that list show here; a null argument leaves
            // NumberList null.
            this.NumberList = blocks;
        }
    }
}
