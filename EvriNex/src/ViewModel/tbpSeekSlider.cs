/*
 * Extends Slider so the tooltip shown while dragging the thumb can display a bound value or a
 * formatted time. After the base drag handlers run, FormatAutoToolTipContent takes the base
 * class's private tooltip through reflection. It replaces the content with AutoToolTipSetValue
 * when that is set. When AutoToolTipFormat is set, it reads the content as milliseconds and
 * formats it as a TimeSpan.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Reflection;

namespace EvriNex.ViewModel
{
    class tbpSeekSlider : Slider
    {
        #region Private Fields

        private string _autoToolTipFormat;
        private string _autoToolTipSetValue;
        private ToolTip _autoToolTip;

        #endregion

        #region Public Properties

        public string AutoToolTipFormat
        {
            get { return _autoToolTipFormat; }
            set { _autoToolTipFormat = value; }
        }

        public string AutoToolTipSetValue
        {
            get { return _autoToolTipSetValue; }
            set { _autoToolTipSetValue = value; }
        }

        #endregion

        #region Overridden Methods

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            // The base call runs first, so the tooltip text it sets is then overwritten here.
            base.OnThumbDragStarted(e);
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        #endregion

        #region Private Properties

        private ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip == null)
                {
                    // Reads Slider's non-public _autoToolTip field and caches the result; while it
                    // is still null, the lookup repeats on the next call.
                    FieldInfo autoToolTipField = typeof(Slider).GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    _autoToolTip = autoToolTipField.GetValue(this) as ToolTip;
                }
                return _autoToolTip;
            }
        }

        #endregion

        #region Private Methods

        private void FormatAutoToolTipContent()
        {
            if (AutoToolTip==null) return;

            // データバインド
            if (AutoToolTipSetValue != null)
            {
                AutoToolTip.Content = AutoToolTipSetValue;
            }

            // The content must be an integer count of milliseconds, with thousands separators of
            // the current culture allowed. For example, "90,500" becomes 90.5 seconds, shown as
            // "01:30" with the format mm\:ss.
            if (!string.IsNullOrEmpty(AutoToolTipFormat))
            {
                TimeSpan setTime = TimeSpan.FromMilliseconds(int.Parse(AutoToolTip.Content.ToString(), System.Globalization.NumberStyles.AllowThousands));
                AutoToolTip.Content = setTime.ToString(AutoToolTipFormat);
            }
        }

        #endregion
    }
}
