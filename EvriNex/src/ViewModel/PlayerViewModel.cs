/*
 * Exposes one bindable image, LoopImage, whose setter raises a change notification through the
 * base class on every assignment, even of the same value.
 */
using System.Windows;
using System.Drawing;
using System.Windows.Media.Imaging;

using SharpDX;
using SharpDX.Direct3D;


using Bitmap = System.Drawing.Bitmap;


namespace EvriNex.ViewModel
{
    class PlayerViewModel : ViewModelBase
    {
        private BitmapSource _loopimage;

        public BitmapSource LoopImage
        {
            get { return _loopimage; }
            set
            {
                _loopimage = value;
                RaisePropertyChanged("LoopImage");
            }
        }

        public PlayerViewModel()
        {
        }

    }
}
