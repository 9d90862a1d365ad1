/*
 * Holds an ID and name for one mouse assignment entry, plus the numeric action codes used for
 * mouse gestures.
 */
namespace EvriNex.ViewModel
{
    public class MouseSetting
    {
        // マウスアサイン
        public const ushort GES_NOTHING = 0;
        /// <summary>
        /// XmlSettings writes these codes as numbers into the mouse section of the default settings
        /// document.
        /// </summary>
        public const ushort GES_PLAYPAUSE = 1;
        public const ushort GES_STOP = 2;
        public const ushort GES_PREBLOCK = 3;
        public const ushort GES_NEXTBLOCK = 4;
        public const ushort GES_FULLWIN = 5;

        private int _id;
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
