using System;
using System.Collections.Generic;
using System.Windows;

namespace BrariRel
{
    /// <summary>
    /// 包含页面资源文件序列的结构体。
    /// </summary>
    public struct FileSequence
    {
        /// <summary>
        /// 获取或设置页面编号。
        /// </summary>
        public int Number {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的背景图文件名。
        /// </summary>
        public string BackgroundName {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的工具控制流文件名。
        /// </summary>
        public string ControlName {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的输入流文件名。
        /// </summary>
        public string DrawingName {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的音频文件名。
        /// </summary>
        public string AudioName {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的显示尺寸。
        /// </summary>
        public Size DisplaySize {
            // A default(FileSequence) has a 0 by 0 size, not Size.Empty. Its strings, Type and
            // both answer lists are null.
            get; set;
        }
        /// <summary>
        /// 获取或设置页面音频的播放时间。
        /// </summary>
        public int ShowTime {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的类型。
        /// </summary>
        public Enum Type {
            // Declared as System.Enum, so a value of any enum type can be stored here boxed.
            // Reading it back needs a cast to the concrete enum.
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的章节名称。
        /// </summary>
        public string ChapterName {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的链接名称。
        /// </summary>
        public string LinkName {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的链接地址。
        /// </summary>
        public string LinkAddress {
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的选择交互题答案列表。
        /// </summary>
        public IList<Rect> AnswerRects {
            // Copying this struct copies only the list reference. Every copy then shares and
            // changes the same answer lists.
            get; set;
        }
        /// <summary>
        /// 获取或设置页面的选择交互题答案分组列表。
        /// </summary>
        public IList<IList<int>> AnswerGroups {
            get; set;
        }
    }
}
